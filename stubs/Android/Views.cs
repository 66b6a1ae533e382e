// Stands in for Mono.Android's Android.Views (View, ViewGroup, LayoutInflater building the view
// tree from layout XML, menus from menu XML, key and touch events) and Android.Util (Log,
// IAttributeSet). Nothing is drawn or measured: views keep their state for the launcher to show.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Widget;

namespace Android.Util
{
	public interface IAttributeSet
	{
		int AttributeCount { get; }
		string GetAttributeValue(string namespaceUri, string name);
	}

	// The attributes of one element of a layout file.
	class AttributeSet : Java.Lang.Object, IAttributeSet
	{
		internal readonly Dictionary<string, string> Values;

		internal AttributeSet(XElement e)
		{
			Values = e.Attributes().Where(a => !a.IsNamespaceDeclaration).GroupBy(a => a.Name.LocalName).ToDictionary(g => g.Key, g => g.First().Value);
		}

		public int AttributeCount => Values.Count;

		public string GetAttributeValue(string namespaceUri, string name)
		{
			// namespaceUri is ignored and the attribute is found by local name alone, taking the
			// first of any duplicates. Android matches the namespace too, so android:text and
			// app:text count as one attribute here.
			return Values.TryGetValue(name, out string v) ? v : null;
		}
	}

	public partial class DisplayMetrics : Java.Lang.Object
	{
		/// <summary>
		/// Fixed at 480 by 800 with density 1, where Android reports the real display.
		/// </summary>
		public float Density { get; set; } = 1;
		public int WidthPixels { get; set; } = 480;
		public int HeightPixels { get; set; } = 800;
	}

	// Log lines go to log.txt in the device's data folder.
	public static partial class Log
	{
		public static int Verbose(string tag, string msg) => Device.Log("V", tag, msg);
		public static int Debug(string tag, string msg) => Device.Log("D", tag, msg);
		public static int Info(string tag, string msg) => Device.Log("I", tag, msg);
		public static int Warn(string tag, string msg) => Device.Log("W", tag, msg);
		public static int Error(string tag, string msg) => Device.Log("E", tag, msg);
		public static int Debug(string tag, string format, params object[] args) => Device.Log("D", tag, Format(format, args));
		public static int Info(string tag, string format, params object[] args) => Device.Log("I", tag, Format(format, args));
		public static int Warn(string tag, string format, params object[] args) => Device.Log("W", tag, Format(format, args));
		public static int Error(string tag, string format, params object[] args) => Device.Log("E", tag, Format(format, args));

		static string Format(string format, object[] args)
		{
			// A format that string.Format rejects is logged as the format followed by the
			// arguments, where Mono.Android lets the FormatException reach the caller.
			try { return string.Format(format, args); } catch (FormatException) { return format + " " + string.Join(" ", args); }
		}
	}
}

namespace Android.Views
{
	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8
	}

	[Flags]
	public enum GravityFlags
	{
		NoGravity = 0,
		CenterHorizontal = 1,
		Left = 3,
		Right = 5,
		CenterVertical = 16,
		Center = 17,
		Top = 48,
		Bottom = 80,
		Start = 8388611,
		End = 8388613
	}

	public enum FocusSearchDirection
	{
		Backward = 1,
		Forward = 2,
		Left = 17,
		Up = 33,
		Right = 66,
		Down = 130
	}

	public enum Keycode
	{
		Back = 4,
		Enter = 66,
		Del = 67,
		Menu = 82,
		Search = 84
	}

	public enum KeyEventActions
	{
		Down = 0,
		Up = 1
	}

	public enum MotionEventActions
	{
		Down = 0,
		Up = 1,
		Move = 2,
		Cancel = 3
	}

	[Flags]
	public enum SoftInput
	{
		StateUnspecified = 0,
		StateHidden = 2,
		StateAlwaysHidden = 3,
		StateVisible = 4,
		StateAlwaysVisible = 5,
		AdjustResize = 16,
		AdjustPan = 32
	}

	public partial class KeyEvent : Java.Lang.Object
	{
		public KeyEvent(KeyEventActions action, Keycode code)
		{
			Action = action;
			KeyCode = code;
		}

		public KeyEventActions Action { get; }
		public Keycode KeyCode { get; }
	}

	public partial class MotionEvent : Java.Lang.Object
	{
		internal MotionEvent(MotionEventActions action, float x, float y)
		{
			Action = action;
			RawX = x;
			RawY = y;
		}

		public MotionEventActions Action { get; }
		public float RawX { get; }
		public float RawY { get; }
		public float GetX() => RawX;
		public float GetY() => RawY;
	}

	public partial class Window : Java.Lang.Object
	{
	}

	public interface IViewParent
	{
	}

	public partial class View : Java.Lang.Object
	{
		public interface IOnClickListener
		{
			void OnClick(View v);
		}

		public interface IOnTouchListener
		{
			bool OnTouch(View v, MotionEvent e);
		}

		public partial class LongClickEventArgs : EventArgs
		{
			public LongClickEventArgs(bool handled)
			{
				Handled = handled;
			}

			public bool Handled { get; set; }
		}

		public partial class TouchEventArgs : EventArgs
		{
			public TouchEventArgs(bool handled, MotionEvent e)
			{
				Handled = handled;
				Event = e;
			}

			public bool Handled { get; set; }
			public MotionEvent Event { get; }
		}

		IOnClickListener clickListener;
		IOnTouchListener touchListener;
		// Set by RegisterForContextMenu: who builds this view's context menu and gets its choice.
		internal Action<IContextMenu, View, IContextMenuContextMenuInfo> CreateContextMenu;
		internal Func<IMenuItem, bool> ContextItemSelected;

		public View(Context context)
		{
			Context = context;
		}

		public View(Context context, IAttributeSet attrs) : this(context)
		{
		}

		public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context)
		{
		}

		public Context Context { get; }
		public Resources Resources => Context.Resources;
		public virtual int Id { get; set; }
		public IViewParent Parent { get; internal set; }
		public ViewStates Visibility { get; set; }
		public bool Enabled { get; set; } = true;
		public Java.Lang.Object Tag { get; set; }
		public Drawable Background { get; set; }
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		/// <summary>
		/// Always null, unlike Android, where an attached view has a window token.
		/// </summary>
		public IBinder WindowToken => null;
		/// <summary>
		/// Sizes come from layout params, not measurement. A fixed size gives its number, and
		/// MatchParent (-1) or WrapContent (-2) gives 0, while Android gives the laid-out size;
		/// Left and Top are always 0.
		/// </summary>
		public int Width => Math.Max(0, LayoutParameters?.Width ?? 0);
		public int Height => Math.Max(0, LayoutParameters?.Height ?? 0);
		public int Left => 0;
		public int Top => 0;
		public int Right => Width;
		public int Bottom => Height;

		// Shown on the screen: this view and every parent visible.
		public bool IsShown => Visibility == ViewStates.Visible && (Parent == null || Parent is View p && p.IsShown);

		public event EventHandler Click;
		public event EventHandler<LongClickEventArgs> LongClick;
		public event EventHandler<TouchEventArgs> Touch;

		public void SetOnClickListener(IOnClickListener l) => clickListener = l;
		public void SetOnTouchListener(IOnTouchListener l) => touchListener = l;

		public virtual bool PerformClick()
		{
			clickListener?.OnClick(this);
			Click?.Invoke(this, EventArgs.Empty);
			return clickListener != null || Click != null;
		}

		public virtual bool PerformLongClick()
		{
			var e = new LongClickEventArgs(true);
			if (LongClick != null)
			{
				LongClick(this, e);
				// A LongClick handler decides alone: if it sets Handled to false, the context menu
				// is not opened. Android falls back to the context menu when the long-click
				// listener does not consume the event.
				return e.Handled;
			}
			if (CreateContextMenu == null)
				return false;
			Device.OpenContextMenu(this, null);
			return true;
		}

		// A touch (down or up) at x, y, as the launcher's finger gives it.
		internal bool DispatchTouch(MotionEventActions action, float x)
		{
			var e = new MotionEvent(action, x, 0);
			if (touchListener != null && touchListener.OnTouch(this, e))
				return true;
			var args = new TouchEventArgs(true, e);
			Touch?.Invoke(this, args);
			return Touch != null && args.Handled;
		}

		public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
		public void SetBackgroundResource(int resid) => Background = resid == 0 ? null : Resources.GetDrawable(resid);
		public void SetBackgroundDrawable(Drawable d) => Background = d;
		/// <summary>
		/// SetPadding, BringToFront, Invalidate and RequestLayout do nothing, and RequestFocus
		/// always reports success, even for views Android would not focus.
		/// </summary>
		public void SetPadding(int left, int top, int right, int bottom) { }
		public bool RequestFocus() => true;
		public bool RequestFocus(FocusSearchDirection direction) => true;
		public void BringToFront() { }
		public void Invalidate() { }
		public void RequestLayout() { }

		public bool Post(Action action)
		{
			Looper.MainLooper.Post(action, 0, this);
			return true;
		}

		public bool PostDelayed(Action action, long delayMillis)
		{
			Looper.MainLooper.Post(action, delayMillis, this);
			return true;
		}

		public bool RemoveCallbacks(Action action)
		{
			Looper.MainLooper.Remove(action, this);
			return true;
		}

		public virtual bool DispatchKeyEvent(KeyEvent e)
		{
			// Always false: key events reach no listener here, unlike Android, which dispatches
			// them through the view's key handling.
			return false;
		}

		protected virtual void OnDraw(Canvas canvas)
		{
		}

		public View FindViewById(int id)
		{
			return Find(id);
		}

		public T FindViewById<T>(int id) where T : View
		{
			return (T)Find(id);
		}

		internal virtual View Find(int id)
		{
			return id != 0 && Id == id ? this : null;
		}

		// The launcher's text for this view: its type, id, text and state.
		internal virtual void Describe(List<string> parts)
		{
		}
	}

	public partial class ViewGroup : View, IViewParent
	{
		public partial class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public const int FillParent = -1;
			public const int WrapContent = -2;

			public LayoutParams(int width, int height)
			{
				Width = width;
				Height = height;
			}

			public int Width { get; set; }
			public int Height { get; set; }
		}

		readonly List<View> children = new List<View>();

		public ViewGroup(Context context) : base(context)
		{
		}

		public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
		}

		public int ChildCount => children.Count;

		public View GetChildAt(int index)
		{
			return index >= 0 && index < children.Count ? children[index] : null;
		}

		public int IndexOfChild(View child)
		{
			return children.IndexOf(child);
		}

		public virtual void AddView(View child)
		{
			AddView(child, -1);
		}

		public virtual void AddView(View child, int index)
		{
			if (child.Parent != null)
				throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
			child.Parent = this;
			child.LayoutParameters = child.LayoutParameters ?? new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
			children.Insert(index < 0 ? children.Count : index, child);
		}

		public virtual void AddView(View child, LayoutParams layoutParams)
		{
			child.LayoutParameters = layoutParams;
			AddView(child, -1);
		}

		public virtual void AddView(View child, int width, int height)
		{
			AddView(child, new LayoutParams(width, height));
		}

		public virtual void RemoveView(View view)
		{
			if (children.Remove(view))
				view.Parent = null;
		}

		public virtual void RemoveViewAt(int index)
		{
			RemoveView(children[index]);
		}

		public virtual void RemoveAllViews()
		{
			foreach (var c in children)
				c.Parent = null;
			children.Clear();
		}

		internal override View Find(int id)
		{
			return base.Find(id) ?? children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);
		}
	}

	public partial class LayoutInflater : Java.Lang.Object
	{
		internal LayoutInflater(Context context)
		{
			Context = context;
		}

		public Context Context { get; }

		public static LayoutInflater From(Context context)
		{
			return new LayoutInflater(context);
		}

		public View Inflate(int resource, ViewGroup root)
		{
			return Inflate(resource, root, root != null);
		}

		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			View view;
			// Every framework layout, whatever its name, inflates as a single TextView with id
			// Text1 that fills the width; Android builds the named layout.
			if (Res.Name(resource).Name.StartsWith("android:"))
				view = new TextView(Context) { Id = Android.Resource.Id.Text1, LayoutParameters = new ViewGroup.LayoutParams(-1, -2) };
			else
			{
				var xml = Res.Xml(resource, "layout");
				// The merge's children go straight into root even when attachToRoot is false, and
				// with a null root they are built loose and null is returned. Android throws
				// InflateException unless a root is given and attachToRoot is true.
				if (xml.Name.LocalName == "merge")
				{
					foreach (var child in xml.Elements())
						Build(child, root);
					return root;
				}
				view = Build(xml, null);
			}
			if (root != null && attachToRoot)
			{
				root.AddView(view);
				return root;
			}
			return view;
		}

		// Builds one element and its children; adds it to parent when there is one.
		View Build(XElement e, ViewGroup parent)
		{
			var attrs = new AttributeSet(e);
			View view;
			string name = e.Name.LocalName;
			if (name == "include")
			{
				view = Inflate(Res.Ref(attrs.GetAttributeValue(null, "layout")), null, false);
				if (view == null)
					return null;
			}
			else if (name == "requestFocus")
				return null;
			else
			{
				if (name == "view")
					name = attrs.GetAttributeValue(null, "class");
				var type = ViewType(name, e.HasElements);
				var ctor = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
				view = ctor != null ? (View)ctor.Invoke(new object[] { Context, attrs }) : (View)Activator.CreateInstance(type, Context);
			}
			Apply(view, attrs.Values);
			if (view is ViewGroup group && name != "include")
			{
				foreach (var child in e.Elements())
					Build(child, group);
			}
			parent?.AddView(view);
			return view;
		}

		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

		// A framework view by its simple name; a support or app view by its dotted name.
		static Type ViewType(string name, bool hasChildren)
		{
			lock (types)
			{
				if (types.TryGetValue(name, out Type t))
					return t;
				var mono = typeof(View).Assembly;
				if (!name.Contains('.'))
					t = new[] { "Android.Widget.", "Android.Views.", "Android.Webkit." }.Select(ns => mono.GetType(ns + name, false, true)).FirstOrDefault(x => x != null);
				else
				{
					t = mono.GetType(name, false, true) ?? Device.App.GetType(name, false, true);
					string simple = name.Substring(name.LastIndexOf('.') + 1);
					t = t ?? Device.AppTypes.Concat(mono.GetTypes()).FirstOrDefault(x => typeof(View).IsAssignableFrom(x) && string.Equals(x.Name, simple, StringComparison.OrdinalIgnoreCase));
				}
				// An unknown class is logged and replaced by FrameLayout (when it has children) or
				// View, and that choice is cached under the name. Android throws InflateException
				// instead.
				if (t == null || !typeof(View).IsAssignableFrom(t))
				{
					Log.Warn("LayoutInflater", "no view class " + name);
					t = hasChildren ? typeof(FrameLayout) : typeof(View);
				}
				return types[name] = t;
			}
		}

		static int Size(string value)
		{
			if (value == "match_parent" || value == "fill_parent")
				return ViewGroup.LayoutParams.MatchParent;
			// Units are dropped, not converted: "16dp", "16sp" and "16px" all give 16. Anything
			// that does not start with a digit, including wrap_content, a dimen reference or a
			// missing value, gives WrapContent. Android converts by density and throws when
			// layout_width or layout_height is missing.
			var m = Regex.Match(value ?? "", @"^[\d.]+");
			return m.Success ? (int)float.Parse(m.Value, System.Globalization.CultureInfo.InvariantCulture) : ViewGroup.LayoutParams.WrapContent;
		}

		static Drawable Image(string value)
		{
			int id = Res.Ref(value);
			return id == 0 ? (value.StartsWith("#") ? new ColorDrawable(Color.ParseColor(value)) : null) : Device.Resources.GetDrawable(id);
		}

		// The attributes the stand-in keeps.
		static void Apply(View view, Dictionary<string, string> a)
		{
			string v;
			if (a.TryGetValue("id", out v))
				view.Id = Res.Ref(v);
			view.LayoutParameters = new ViewGroup.LayoutParams(Size(a.GetValueOrDefault("layout_width")), Size(a.GetValueOrDefault("layout_height")));
			if (a.TryGetValue("visibility", out v))
				view.Visibility = v == "gone" ? ViewStates.Gone : v == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
			if (a.TryGetValue("enabled", out v))
				view.Enabled = v != "false";
			if (a.TryGetValue("tag", out v))
				view.Tag = Res.Text(v);
			if (a.TryGetValue("background", out v))
				view.Background = Image(v);
			if (view is ImageView image && a.TryGetValue("src", out v))
				image.SetImageDrawable(Image(v));
			if (view is LinearLayout linear && a.TryGetValue("orientation", out v))
				linear.Orientation = v == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
			if (view is TextView text)
			{
				if (a.TryGetValue("text", out v))
					text.SetTextQuietly(Res.Text(v));
				if (a.TryGetValue("hint", out v))
					text.Hint = Res.Text(v);
				var drawables = new[] { "drawableLeft|drawableStart", "drawableTop", "drawableRight|drawableEnd", "drawableBottom" }
					.Select(k => k.Split('|').Select(n => a.GetValueOrDefault(n)).FirstOrDefault(x => x != null)).Select(x => x == null ? null : Image(x)).ToArray();
				text.SetCompoundDrawablesWithIntrinsicBounds(drawables[0], drawables[1], drawables[2], drawables[3]);
				if (view is CompoundButton check && a.TryGetValue("checked", out v))
					check.Checked = v == "true";
			}
		}
	}

	public interface IMenuItem
	{
		int ItemId { get; }
		int GroupId { get; }
		int Order { get; }
		string TitleFormatted { get; }
		bool IsVisible { get; }
		bool IsEnabled { get; }
		bool IsChecked { get; }
		View ActionView { get; }
		IContextMenuContextMenuInfo MenuInfo { get; }
		IMenuItem SetVisible(bool visible);
		IMenuItem SetEnabled(bool enabled);
		IMenuItem SetChecked(bool check);
		IMenuItem SetTitle(string title);
		IMenuItem SetTitle(int title);
		IMenuItem SetIcon(int iconRes);
		IMenuItem SetIcon(Drawable icon);
		IMenuItem SetActionView(View view);
	}

	public interface IMenu
	{
		IMenuItem Add(string title);
		IMenuItem Add(int titleRes);
		IMenuItem Add(int groupId, int itemId, int order, string title);
		IMenuItem Add(int groupId, int itemId, int order, int titleRes);
		IMenuItem FindItem(int id);
		IMenuItem GetItem(int index);
		void RemoveItem(int id);
		void Clear();
		int Size();
		bool HasVisibleItems { get; }
	}

	public interface IContextMenuContextMenuInfo
	{
	}

	public interface IContextMenu : IMenu
	{
		IContextMenu SetHeaderTitle(string title);
		IContextMenu SetHeaderTitle(int titleRes);
	}

	// An options or context menu: items in order, each pressable.
	class Menu : Java.Lang.Object, IContextMenu
	{
		internal readonly List<MenuItem> Items = new List<MenuItem>();
		internal readonly Context Context;
		internal string HeaderTitle;
		// The view a context menu was opened on.
		internal View Owner;

		internal Menu(Context context)
		{
			Context = context;
		}

		public IMenuItem Add(string title) => Add(0, 0, 0, title);
		public IMenuItem Add(int titleRes) => Add(0, 0, 0, titleRes);
		public IMenuItem Add(int groupId, int itemId, int order, int titleRes) => Add(groupId, itemId, order, Context.GetString(titleRes));

		public IMenuItem Add(int groupId, int itemId, int order, string title)
		{
			var item = new MenuItem(this) { ItemId = itemId, GroupId = groupId, Order = order, TitleFormatted = title };
			int i = Items.FindIndex(x => x.Order > order);
			Items.Insert(i < 0 ? Items.Count : i, item);
			return item;
		}

		public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);
		public IMenuItem GetItem(int index) => Items[index];
		public void RemoveItem(int id) => Items.RemoveAll(i => i.ItemId == id);
		public void Clear() => Items.Clear();
		public int Size() => Items.Count;
		public bool HasVisibleItems => Items.Any(i => i.IsVisible);
		public IContextMenu SetHeaderTitle(string title) { HeaderTitle = title; return this; }
		public IContextMenu SetHeaderTitle(int titleRes) => SetHeaderTitle(Context.GetString(titleRes));

		// The item the launcher names: by id name, by number, or by title.
		internal MenuItem Named(string name)
		{
			int id = Res.Id("id", name);
			return Items.FirstOrDefault(i => id != 0 && i.ItemId == id) ?? Items.FirstOrDefault(i => int.TryParse(name, out int n) && i.ItemId == n)
				?? Items.FirstOrDefault(i => string.Equals(i.TitleFormatted, name, StringComparison.OrdinalIgnoreCase));
		}

		internal View FindView(int id)
		{
			return Items.Where(i => i.IsVisible && i.ItemId == id).Select(i => i.View).FirstOrDefault();
		}

		public override string ToString()
		{
			return string.Join(", ", Items.Select(i => (Res.IdName(i.ItemId) ?? "0") + " \"" + i.TitleFormatted + "\"" + (i.IsVisible ? "" : " (hidden)")));
		}
	}

	class MenuItem : Java.Lang.Object, IMenuItem
	{
		readonly Menu menu;
		View view;

		internal MenuItem(Menu menu)
		{
			this.menu = menu;
		}

		public int ItemId { get; internal set; }
		public int GroupId { get; internal set; }
		public int Order { get; internal set; }
		public string TitleFormatted { get; internal set; }
		public bool IsVisible { get; private set; } = true;
		public bool IsEnabled { get; private set; } = true;
		public bool IsChecked { get; private set; }
		public View ActionView { get; private set; }
		public IContextMenuContextMenuInfo MenuInfo { get; internal set; }
		internal Drawable Icon;

		// The item as a view in the action bar (its action view, or a button that selects it).
		internal View View
		{
			get
			{
				if (ActionView != null)
					return ActionView;
				if (view == null)
				{
					view = new View(menu.Context) { Id = ItemId };
					view.Click += (s, e) => Device.SelectMenuItem(menu, this);
				}
				return view;
			}
		}

		public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
		public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }
		public IMenuItem SetChecked(bool check) { IsChecked = check; return this; }
		public IMenuItem SetTitle(string title) { TitleFormatted = title; return this; }
		public IMenuItem SetTitle(int title) => SetTitle(menu.Context.GetString(title));
		public IMenuItem SetIcon(int iconRes) => SetIcon(menu.Context.Resources.GetDrawable(iconRes));
		public IMenuItem SetIcon(Drawable icon) { Icon = icon; return this; }
		public IMenuItem SetActionView(View view) { ActionView = view; if (view != null) view.Id = ItemId; return this; }
	}

	public partial class MenuInflater : Java.Lang.Object
	{
		readonly Context context;

		public MenuInflater(Context context)
		{
			this.context = context;
		}

		public void Inflate(int menuRes, IMenu menu)
		{
			// Items of nested submenus are flattened into this menu in document order, each taking
			// the current size as its order. Groups, orderInCategory, checkable and icon
			// attributes are not read, whereas Android builds submenus and keeps those attributes.
			foreach (var e in Res.Xml(menuRes, "menu").Descendants().Where(x => x.Name.LocalName == "item"))
			{
				var a = new AttributeSet(e).Values;
				var item = menu.Add(0, Res.Ref(a.GetValueOrDefault("id")), menu.Size(), Res.Text(a.GetValueOrDefault("title")));
				item.SetVisible(a.GetValueOrDefault("visible") != "false");
				item.SetEnabled(a.GetValueOrDefault("enabled") != "false");
				string viewClass = a.GetValueOrDefault("actionViewClass");
				if (viewClass != null)
				{
					var type = typeof(View).Assembly.GetType(viewClass, false, true) ?? typeof(SearchView);
					item.SetActionView((View)Activator.CreateInstance(type, context));
				}
			}
		}
	}
}
