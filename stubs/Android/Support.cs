// Stands in for the Android support library v4 (Android.Support.V4.App fragments, FragmentActivity and
// its FragmentManager with transactions, FragmentPagerAdapter; Android.Support.V4.View's ViewPager;
// Android.Support.V4.Widget's SwipeRefreshLayout) and for Mono.Android's ActionBar tabs with the
// launcher's "tab N". A fragment's view (from OnCreateView) is added under its container, so it shows
// in the screen text there; a ViewPager holds the view of its current page only.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	public enum ActionBarNavigationMode
	{
		Standard = 0,
		List = 1,
		Tabs = 2
	}

	// The framework's own transaction, handed to tab listeners (the app's fragments are the support ones).
	public partial class FragmentTransaction : Java.Lang.Object
	{
		internal FragmentTransaction()
		{
		}
	}

	public partial class ActionBar
	{
		public interface ITabListener
		{
			void OnTabSelected(Tab tab, FragmentTransaction ft);
			void OnTabUnselected(Tab tab, FragmentTransaction ft);
			void OnTabReselected(Tab tab, FragmentTransaction ft);
		}

		public partial class Tab : Java.Lang.Object
		{
			readonly ActionBar bar;
			internal ITabListener Listener;

			internal Tab(ActionBar bar)
			{
				this.bar = bar;
			}

			public Java.Lang.Object Tag { get; private set; }
			public string Text { get; private set; }

			public Tab SetTag(Java.Lang.Object obj) { Tag = obj; return this; }
			public Tab SetText(string text) { Text = text; return this; }
			public Tab SetText(int resId) => SetText(bar.activity.GetString(resId));
			public Tab SetTabListener(ITabListener listener) { Listener = listener; return this; }
		}

		readonly List<Tab> tabs = new List<Tab>();
		Tab selectedTab;

		// The launcher's "tab N": tab N of the top activity's action bar, else page N of its ViewPager.
		static ActionBar()
		{
			Device.Commands["tab"] = arg => {
				var top = Device.Top ?? throw new CommandException("no activity");
				if (!int.TryParse(arg, out int n) || n < 0)
					throw new CommandException("tab N: N is a number");
				var bar = top.ActionBar;
				if (bar.tabs.Count > 0)
					bar.SetSelectedNavigationItem(n < bar.tabs.Count ? n : throw new CommandException("no tab " + n));
				else
				{
					var pager = ViewPager.In(top.FindViewById(Android.Resource.Id.Content)) ?? throw new CommandException("no tabs and no pager");
					pager.SetCurrentItem(n < (pager.Adapter?.Count ?? 0) ? n : throw new CommandException("no page " + n), true);
				}
			};
		}

		public ActionBarNavigationMode NavigationMode { get; set; }
		internal int TabCount => tabs.Count;

		public Tab NewTab() => new Tab(this);

		// The first tab added becomes the selected one.
		public void AddTab(Tab tab)
		{
			tabs.Add(tab);
			if (selectedTab == null)
				SelectTab(tab);
		}

		public void SetSelectedNavigationItem(int position) => SelectTab(tabs[position]);

		void SelectTab(Tab tab)
		{
			var ft = new FragmentTransaction();
			if (tab == selectedTab)
			{
				tab.Listener?.OnTabReselected(tab, ft);
				return;
			}
			var old = selectedTab;
			selectedTab = tab;
			old?.Listener?.OnTabUnselected(old, ft);
			tab.Listener?.OnTabSelected(tab, ft);
		}

		// The screen's line for the tabs, e.g. 0 "Chats" (selected), 1 "Contacts".
		internal string DescribeTabs()
		{
			return tabs.Count == 0 ? null : string.Join(", ", tabs.Select((t, i) => i + " " + TextView.Quote(t.Text ?? "") + (t == selectedTab ? " (selected)" : "")));
		}
	}
}

namespace Android.Support.V4.Content
{
	// Placeholder: the app only imports this namespace.
	public static partial class ContextCompat
	{
	}
}

namespace Android.Support.V4.App
{
	using View = Android.Views.View;

	public partial class Fragment : Java.Lang.Object
	{
		internal string FragmentTag;
		internal bool Added, Hidden;

		public Fragment()
		{
		}

		public FragmentActivity Activity { get; internal set; }
		public Bundle Arguments { get; set; }
		public View View { get; internal set; }
		public Resources Resources => Activity?.Resources ?? throw new InvalidOperationException("Fragment " + this + " not attached to Activity");
		/// <summary>
		/// The library also needs the view to be attached to a window. This stub does not check
		/// that.
		/// </summary>
		public bool IsVisible => Added && !Hidden && View != null && View.Visibility == ViewStates.Visible;

		/// <summary>
		/// With no activity this throws NullReferenceException, where the library throws
		/// IllegalStateException for a fragment not attached.
		/// </summary>
		public void StartActivity(Intent intent) => Activity.StartActivity(intent);

		public void RegisterForContextMenu(View view)
		{
			view.CreateContextMenu = OnCreateContextMenu;
			view.ContextItemSelected = OnContextItemSelected;
		}

		public virtual void OnCreate(Bundle savedInstanceState) { }
		public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
		public virtual void OnDestroy() { }
		public virtual void OnDestroyView() { }
		public virtual void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo) { }
		public virtual bool OnContextItemSelected(IMenuItem item) => false;

		internal void SetHidden(bool hidden)
		{
			Hidden = hidden;
			if (View != null)
				View.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
		}
	}

	public partial class FragmentActivity : Activity
	{
		FragmentManager fragments;

		public FragmentManager SupportFragmentManager => fragments ?? (fragments = new FragmentManager(this));

		// As on a device: transactions committed in OnCreate run when the activity starts.
		protected internal override void OnStart()
		{
			base.OnStart();
			fragments?.ExecutePendingTransactions();
		}

		protected internal override void OnDestroy()
		{
			fragments?.DestroyAll();
			base.OnDestroy();
		}
	}

	public partial class FragmentManager : Java.Lang.Object
	{
		readonly FragmentActivity activity;
		readonly List<Fragment> added = new List<Fragment>();
		readonly List<FragmentTransaction> pending = new List<FragmentTransaction>();

		internal FragmentManager(FragmentActivity activity)
		{
			this.activity = activity;
		}

		public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

		internal Fragment FindFragmentByTag(string tag) => added.LastOrDefault(f => f.FragmentTag == tag);

		internal void ExecutePendingTransactions()
		{
			while (pending.Count > 0)
			{
				var t = pending[0];
				pending.RemoveAt(0);
				t.Run();
			}
		}

		internal void Schedule(FragmentTransaction t)
		{
			pending.Add(t);
			Looper.MainLooper.Post(ExecutePendingTransactions, 0, null);
		}

		// Adds a fragment: OnCreate, then OnCreateView, its view put under the container (by id) when
		// attach is set.
		internal void Add(Fragment f, ViewGroup container, int containerId, string tag, bool attach)
		{
			if (f.Added)
				throw new InvalidOperationException("Fragment already added: " + f);
			if (container == null && containerId != 0)
				container = activity.FindViewById(containerId) as ViewGroup ?? throw new ArgumentException("No view found for id 0x" + containerId.ToString("x") + " (" + Res.IdName(containerId) + ") for fragment " + f.GetType().Name);
			f.Activity = activity;
			f.FragmentTag = tag;
			f.Added = true;
			added.Add(f);
			// OnCreate and OnCreateView always get a null bundle here. On a device they get the
			// saved state when the activity is recreated.
			f.OnCreate(null);
			f.View = f.OnCreateView(activity.LayoutInflater, container, null);
			f.SetHidden(f.Hidden);
			if (f.View != null && attach && container != null)
				container.AddView(f.View);
		}

		internal void DestroyAll()
		{
			// Only OnDestroy runs. The support library calls OnDestroyView before OnDestroy for a
			// fragment that has a view.
			foreach (var f in added.ToList())
				f.OnDestroy();
			added.Clear();
		}
	}

	public partial class FragmentTransaction : Java.Lang.Object
	{
		readonly FragmentManager manager;
		readonly List<Action> ops = new List<Action>();
		bool committed;

		internal FragmentTransaction(FragmentManager manager)
		{
			this.manager = manager;
		}

		public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
		{
			ops.Add(() => manager.Add(fragment, null, containerViewId, tag, true));
			return this;
		}

		public FragmentTransaction Hide(Fragment fragment)
		{
			ops.Add(() => fragment.SetHidden(true));
			return this;
		}

		public FragmentTransaction Show(Fragment fragment)
		{
			ops.Add(() => fragment.SetHidden(false));
			return this;
		}

		// Runs on the UI thread soon after, as on a device.
		public int Commit()
		{
			if (committed)
				throw new InvalidOperationException("commit already called");
			committed = true;
			manager.Schedule(this);
			return -1;
		}

		internal void Run()
		{
			foreach (var op in ops)
				op();
		}
	}

	// Each page is the fragment GetItem gives for it, added once (tagged by pager and position).
	public abstract partial class FragmentPagerAdapter : PagerAdapter
	{
		readonly FragmentManager manager;

		protected FragmentPagerAdapter(FragmentManager fm)
		{
			manager = fm;
		}

		public abstract Fragment GetItem(int position);

		internal override View GetPage(ViewGroup container, int position)
		{
			string tag = "android:switcher:" + container.Id + ":" + position;
			var f = manager.FindFragmentByTag(tag);
			if (f == null)
			{
				f = GetItem(position);
				if (f == null)
					return null;
				manager.Add(f, container, 0, tag, false);
			}
			return f.View;
		}
	}
}

namespace Android.Support.V4.View
{
	public abstract partial class PagerAdapter : Java.Lang.Object
	{
		internal event Action Changed;

		public abstract int Count { get; }

		public virtual void NotifyDataSetChanged()
		{
			Changed?.Invoke();
		}

		internal virtual Android.Views.View GetPage(ViewGroup container, int position) => null;
	}

	// Every page is made when the adapter is set or changes (after the current UI work, as on a device
	// at layout); the current page's view is the pager's only child.
	public partial class ViewPager : ViewGroup
	{
		public interface IOnPageChangeListener
		{
			void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);
			void OnPageSelected(int position);
			void OnPageScrollStateChanged(int state);
		}

		PagerAdapter adapter;
		IOnPageChangeListener listener;
		readonly List<Android.Views.View> pages = new List<Android.Views.View>();
		int current;
		bool stale;

		public ViewPager(Context context) : base(context) { }
		public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public PagerAdapter Adapter
		{
			get { return adapter; }
			set
			{
				if (adapter != null)
					adapter.Changed -= AdapterChanged;
				adapter = value;
				current = 0;
				if (adapter != null)
					adapter.Changed += AdapterChanged;
				AdapterChanged();
			}
		}

		public void SetOnPageChangeListener(IOnPageChangeListener listener) => this.listener = listener;

		// Before the pages are made (as before a device's first layout) it only sets the page to show.
		public void SetCurrentItem(int item, bool smoothScroll)
		{
			// smoothScroll is ignored and only OnPageSelected is raised. The library's ViewPager
			// animates the move and also reports OnPageScrolled and scroll-state changes.
			int count = adapter?.Count ?? 0;
			item = Math.Max(0, Math.Min(item, count - 1));
			if (item == current || count == 0)
				return;
			current = item;
			if (!stale)
				Show();
			listener?.OnPageSelected(item);
		}

		void AdapterChanged()
		{
			if (stale)
				return;
			stale = true;
			Post(Populate);
		}

		void Populate()
		{
			if (!stale)
				return;
			stale = false;
			pages.Clear();
			for (int i = 0; adapter != null && i < adapter.Count; i++)
				pages.Add(adapter.GetPage(this, i));
			current = Math.Max(0, Math.Min(current, pages.Count - 1));
			Show();
		}

		void Show()
		{
			RemoveAllViews();
			var page = current < pages.Count ? pages[current] : null;
			if (page != null)
			{
				(page.Parent as ViewGroup)?.RemoveView(page);
				AddView(page);
			}
		}

		internal override void Describe(List<string> parts)
		{
			if (pages.Count > 0)
				parts.Add("page " + current + " of " + pages.Count);
		}

		// The first pager in a view tree.
		internal static ViewPager In(Android.Views.View view)
		{
			if (view is ViewPager pager)
				return pager;
			var group = view as ViewGroup;
			for (int i = 0; group != null && i < group.ChildCount; i++)
			{
				var found = In(group.GetChildAt(i));
				if (found != null)
					return found;
			}
			return null;
		}
	}
}

namespace Android.Support.V4.Widget
{
	using View = Android.Views.View;

	// The launcher's "click" on it is the pull: it starts refreshing and raises Refresh.
	public partial class SwipeRefreshLayout : ViewGroup
	{
		public SwipeRefreshLayout(Context context) : base(context) { }
		public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public event EventHandler Refresh;

		public bool Refreshing { get; set; }

		/// <summary>
		/// Ignores the colors, which the library's layout uses for its progress animation.
		/// </summary>
		public void SetColorScheme(int colorRes1, int colorRes2, int colorRes3, int colorRes4) { }

		public override bool PerformClick()
		{
			if (Refreshing)
				return false;
			Refreshing = true;
			Refresh?.Invoke(this, EventArgs.Empty);
			return true;
		}

		internal override void Describe(List<string> parts)
		{
			if (Refreshing)
				parts.Add("refreshing");
		}
	}
}
