// Stands in for the phone's display: the screen as text (top activity, its view tree, menus,
// dialogs, then toasts, intents and errors since the last screen). Format: PLAN.md "The launcher".
using System.Collections.Generic;
using System.Linq;
using Android.Content.Res;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	static class Screen
	{
		internal static string Show()
		{
			var lines = new List<string>();
			var top = Device.Top;
			if (top == null)
				lines.Add("(no activity)");
			else
			{
				string title = top.ActionBar.Title;
				lines.Add("== " + top.GetType().Name + (title != null ? " " + TextView.Quote(title) : "") + (Device.InBackground ? " (in background)" : ""));
				if (top.ActionBar.TabCount > 0)
					lines.Add("tabs: " + top.ActionBar.DescribeTabs());
				if (top.ActionBar.CustomView != null)
					Tree(top.ActionBar.CustomView, "actionbar: ", lines);
				for (int i = 0; i < top.Content.ChildCount; i++)
					Tree(top.Content.GetChildAt(i), "", lines);
				if (top.OptionsMenu != null && top.OptionsMenu.Size() > 0)
					lines.Add("menu: " + top.OptionsMenu);
			}
			foreach (var dialog in Device.Shown)
			{
				lines.Add("dialog" + (string.IsNullOrEmpty(dialog.Title) ? "" : " " + TextView.Quote(dialog.Title)));
				dialog.Describe(lines);
				for (int i = 0; i < dialog.Body.ChildCount; i++)
					Tree(dialog.Body.GetChildAt(i), "  ", lines);
			}
			if (Device.ContextMenu != null)
				lines.Add("contextmenu" + (Device.ContextMenu.HeaderTitle != null ? " " + TextView.Quote(Device.ContextMenu.HeaderTitle) : "") + ": " + Device.ContextMenu);
			lock (Device.News)
			{
				lines.AddRange(Device.News);
				Device.News.Clear();
			}
			return string.Join("\n", lines) + "\n";
		}

		// One view a line: type, #id, text, state; children indented; list items numbered.
		static void Tree(View view, string indent, List<string> lines)
		{
			var parts = new List<string> { indent + view.GetType().Name };
			string id = Res.IdName(view.Id);
			if (id != null)
				parts.Add("#" + id);
			view.Describe(parts);
			if (view.Visibility != ViewStates.Visible)
				parts.Add(view.Visibility == ViewStates.Gone ? "gone" : "invisible");
			if (!view.Enabled)
				parts.Add("disabled");
			lines.Add(string.Join(" ", parts));
			if (view.Visibility != ViewStates.Visible || !(view is ViewGroup group))
				return;
			string inner = indent.Replace("actionbar: ", "           ") + "  ";
			for (int i = 0; i < group.ChildCount; i++)
				Tree(group.GetChildAt(i), view is AdapterView ? inner + "[" + i + "] " : inner, lines);
		}
	}
}
