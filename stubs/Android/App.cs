// Stands in for Mono.Android's Android.App (Application, Activity with its lifecycle, ActionBar,
// Dialog, AlertDialog, ProgressDialog, the [Activity]/[Application] attributes), Android.Runtime's
// attributes and Android.Content.PM's enums.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.Runtime
{
	public enum JniHandleOwnership
	{
		DoNotTransfer = 0,
		TransferLocalRef = 1,
		TransferGlobalRef = 2
	}

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Field | AttributeTargets.Property)]
	public sealed partial class GeneratedEnumAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.All)]
	public sealed partial class PreserveAttribute : Attribute
	{
		public bool AllMembers { get; set; }
	}
}

namespace Android.Content.PM
{
	public enum ScreenOrientation
	{
		Unspecified = -1,
		Landscape = 0,
		Portrait = 1,
		User = 2,
		Behind = 3,
		Sensor = 4,
		Nosensor = 5
	}

	[Flags]
	public enum ConfigChanges
	{
		Locale = 4,
		Keyboard = 16,
		KeyboardHidden = 32,
		Orientation = 128,
		ScreenSize = 1024
	}

	public enum LaunchMode
	{
		Multiple = 0,
		SingleTop = 1,
		SingleTask = 2,
		SingleInstance = 3
	}
}

namespace Android.App
{
	public enum Result
	{
		Canceled = 0,
		FirstUser = 1,
		Ok = -1
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed partial class ActivityAttribute : Attribute
	{
		public string Name { get; set; }
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public bool NoHistory { get; set; }
		public bool Exported { get; set; }
		public ScreenOrientation ScreenOrientation { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
		public LaunchMode LaunchMode { get; set; }
		public SoftInput WindowSoftInputMode { get; set; }
		public Type ParentActivity { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly)]
	public sealed partial class ApplicationAttribute : Attribute
	{
		public string Name { get; set; }
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public bool AllowBackup { get; set; }
		public bool Debuggable { get; set; }
		public bool LargeHeap { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed partial class MetaDataAttribute : Attribute
	{
		public MetaDataAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; }
		public string Value { get; set; }
		public string Resource { get; set; }
	}

	public partial class Application : ContextWrapper
	{
		public Application()
		{
		}

		/// <summary>
		/// Ignores both arguments; in Mono.Android this constructor binds the object to the given
		/// Java handle with the given ownership.
		/// </summary>
		public Application(IntPtr javaReference, JniHandleOwnership transfer)
		{
		}

		// The application context (the one the device created).
		public static Context Context => Device.Application;

		public virtual void OnCreate()
		{
		}

		public virtual void OnTerminate()
		{
		}
	}

	public partial class ActionBar : Java.Lang.Object
	{
		readonly Activity activity;

		internal ActionBar(Activity activity)
		{
			this.activity = activity;
		}

		public string Title { get; set; }
		public string Subtitle { get; set; }
		public View CustomView { get; set; }
		public bool IsShowing { get; private set; } = true;
		internal bool HomeAsUp;

		public void SetTitle(int resId) => Title = activity.GetString(resId);
		public void SetSubtitle(int resId) => Subtitle = activity.GetString(resId);
		public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => HomeAsUp = showHomeAsUp;
		/// <summary>
		/// This setter and the ones after it up to SetBackgroundDrawable do nothing here, while
		/// Android's ActionBar changes its home button, logo, title, custom view display, icon or
		/// background.
		/// </summary>
		public void SetHomeButtonEnabled(bool enabled) { }
		public void SetDisplayShowHomeEnabled(bool showHome) { }
		public void SetDisplayShowTitleEnabled(bool showTitle) { }
		public void SetDisplayShowCustomEnabled(bool showCustom) { }
		public void SetIcon(Drawable icon) { }
		public void SetIcon(int resId) { }
		public void SetBackgroundDrawable(Drawable d) { }
		public void SetCustomView(View view) => CustomView = view;
		public void SetCustomView(int resId) => CustomView = activity.LayoutInflater.Inflate(resId, null);
		public void Hide() => IsShowing = false;
		public void Show() => IsShowing = true;
	}

	public partial class Activity : ContextWrapper
	{
		internal readonly FrameLayout Content;
		internal Menu OptionsMenu;
		internal Activity Caller;
		internal int RequestCode = -1;
		internal Result ResultCode = Result.Canceled;
		internal Intent ResultData;
		internal bool Resumed, Destroyed;
		ActionBar actionBar;
		Window window;

		public Activity()
		{
			Content = new FrameLayout(this) { Id = Android.Resource.Id.Content };
		}

		public Intent Intent { get; set; }
		public ActionBar ActionBar => actionBar ?? (actionBar = new ActionBar(this));
		public MenuInflater MenuInflater => new MenuInflater(this);
		public LayoutInflater LayoutInflater => new LayoutInflater(this);
		public Window Window => window ?? (window = new Window());
		public Application Application => Device.Application;
		public bool IsFinishing { get; private set; }
		public bool IsDestroyed => Destroyed;

		public string Title
		{
			get { return ActionBar.Title; }
			set { ActionBar.Title = value; }
		}

		public void SetTitle(int titleId) => Title = GetString(titleId);

		public virtual void SetContentView(int layoutResID)
		{
			Content.RemoveAllViews();
			LayoutInflater.Inflate(layoutResID, Content, true);
		}

		public virtual void SetContentView(View view)
		{
			Content.RemoveAllViews();
			Content.AddView(view);
		}

		// The content's views, then the action bar's (menu items and custom view).
		public View FindViewById(int id)
		{
			return Content.FindViewById(id) ?? OptionsMenu?.FindView(id) ?? actionBar?.CustomView?.FindViewById(id);
		}

		public T FindViewById<T>(int id) where T : View
		{
			return (T)FindViewById(id);
		}

		public void RunOnUiThread(Action action)
		{
			if (Looper.MainLooper.IsCurrent)
				action();
			else
				Looper.MainLooper.Post(action, 0, null);
		}

		public override void StartActivity(Intent intent)
		{
			Device.StartActivity(intent, null, -1);
		}

		public virtual void StartActivityForResult(Intent intent, int requestCode)
		{
			Device.StartActivity(intent, this, requestCode);
		}

		public void StartActivityForResult(Type activityType, int requestCode)
		{
			StartActivityForResult(new Intent(this, activityType), requestCode);
		}

		public void SetResult(Result resultCode)
		{
			SetResult(resultCode, null);
		}

		public void SetResult(Result resultCode, Intent data)
		{
			ResultCode = resultCode;
			ResultData = data;
		}

		public virtual void Finish()
		{
			if (IsFinishing)
				return;
			IsFinishing = true;
			Looper.MainLooper.Post(() => Device.Finish(this), 0, null);
		}

		public void InvalidateOptionsMenu()
		{
			Looper.MainLooper.Post(() => Device.CreateOptionsMenu(this), 0, null);
		}

		public bool MoveTaskToBack(bool nonRoot)
		{
			Looper.MainLooper.Post(Device.MoveToBack, 0, null);
			return true;
		}

		/// <summary>
		/// Does nothing here; Android applies the given enter and exit animations to the next
		/// screen change.
		/// </summary>
		public void OverridePendingTransition(int enterAnim, int exitAnim)
		{
		}

		public void RegisterForContextMenu(View view)
		{
			view.CreateContextMenu = OnCreateContextMenu;
			view.ContextItemSelected = OnContextItemSelected;
		}

		public void UnregisterForContextMenu(View view)
		{
			view.CreateContextMenu = null;
			view.ContextItemSelected = null;
		}

		public void OpenContextMenu(View view)
		{
			Device.OpenContextMenu(view, null);
		}

		protected internal virtual void OnCreate(Bundle savedInstanceState) { }
		protected internal virtual void OnStart() { }
		protected internal virtual void OnRestart() { }
		protected internal virtual void OnResume() { }
		protected internal virtual void OnPause() { }
		protected internal virtual void OnStop() { }
		protected internal virtual void OnDestroy() { }
		protected internal virtual void OnNewIntent(Intent intent) { }
		protected internal virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
		protected internal virtual void OnSaveInstanceState(Bundle outState) { }
		protected internal virtual void OnRestoreInstanceState(Bundle savedInstanceState) { }

		public virtual void OnBackPressed()
		{
			Finish();
		}

		public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e)
		{
			if (keyCode != Keycode.Back)
				return false;
			OnBackPressed();
			return true;
		}

		public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
		public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
		public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
		public virtual void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo) { }
		public virtual bool OnContextItemSelected(IMenuItem item) => false;
	}

	public partial class Dialog : Java.Lang.Object, IDialogInterface
	{
		internal readonly LinearLayout Root;
		internal readonly TextView TitleView;
		internal readonly FrameLayout Body;
		IDialogInterfaceOnDismissListener dismissListener;
		IDialogInterfaceOnCancelListener cancelListener;
		internal bool Cancelable = true, Hidden;
		Window window;

		public Dialog(Context context) : this(context, 0)
		{
		}

		public Dialog(Context context, int themeResId)
		{
			Context = context;
			Root = new LinearLayout(context) { Orientation = Orientation.Vertical };
			TitleView = new TextView(context) { Id = Android.Resource.Id.AlertTitle };
			Body = new FrameLayout(context) { Id = Android.Resource.Id.Content };
			Root.AddView(TitleView);
			Root.AddView(new View(context) { Id = Android.Resource.Id.TitleDivider });
			Root.AddView(Body);
		}

		public Context Context { get; }
		public Window Window => window ?? (window = new Window());
		public bool IsShowing { get; private set; }
		public LayoutInflater LayoutInflater => LayoutInflater.From(Context);
		internal string Title => TitleView.Text;

		public event EventHandler DismissEvent;
		public event EventHandler CancelEvent;
		public event EventHandler ShowEvent;

		public void SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => dismissListener = listener;
		public void SetOnCancelListener(IDialogInterfaceOnCancelListener listener) => cancelListener = listener;
		public void SetCancelable(bool flag) => Cancelable = flag;
		/// <summary>
		/// Ignored here; in Android such a dialog is cancelled when the user touches outside it.
		/// </summary>
		public void SetCanceledOnTouchOutside(bool cancel) { }
		public virtual void SetTitle(string title) => TitleView.Text = title;
		public void SetTitle(int titleId) => SetTitle(Context.GetString(titleId));

		public virtual void SetContentView(int layoutResID)
		{
			Body.RemoveAllViews();
			LayoutInflater.Inflate(layoutResID, Body, true);
		}

		public virtual void SetContentView(View view)
		{
			Body.RemoveAllViews();
			Body.AddView(view);
		}

		public View FindViewById(int id) => Root.FindViewById(id);
		public T FindViewById<T>(int id) where T : View => (T)Root.FindViewById(id);

		public virtual void Show()
		{
			Hidden = false;
			if (IsShowing)
				return;
			IsShowing = true;
			Device.Dialogs.Add(this);
			ShowEvent?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Only sets a flag here; Android's Hide hides the dialog's window without dismissing it.
		/// </summary>
		public virtual void Hide()
		{
			Hidden = true;
		}

		public virtual void Dismiss()
		{
			if (!IsShowing)
				return;
			IsShowing = false;
			Device.Dialogs.Remove(this);
			DismissEvent?.Invoke(this, EventArgs.Empty);
			dismissListener?.OnDismiss(this);
		}

		public virtual void Cancel()
		{
			CancelEvent?.Invoke(this, EventArgs.Empty);
			cancelListener?.OnCancel(this);
			Dismiss();
		}

		// The launcher's lines for this dialog beyond its views.
		internal virtual void Describe(List<string> lines)
		{
		}
	}

	public partial class AlertDialog : Dialog
	{
		internal string Message;
		internal string[] Items;
		internal EventHandler<DialogClickEventArgs> ItemHandler;
		internal readonly string[] ButtonText = new string[3];
		internal readonly EventHandler<DialogClickEventArgs>[] ButtonHandler = new EventHandler<DialogClickEventArgs>[3];
		internal static readonly string[] ButtonNames = { "positive", "negative", "neutral" };

		protected internal AlertDialog(Context context) : base(context, 0) { }
		protected internal AlertDialog(Context context, int themeResId) : base(context, themeResId) { }

		public virtual void SetMessage(string message) => Message = message;
		public void SetView(View view)
		{
			Body.RemoveAllViews();
			if (view != null)
				Body.AddView(view);
		}

		// A button (-1 positive, -2 negative, -3 neutral) or an item (0..) pressed: its handler, then dismiss.
		internal void Press(int which)
		{
			var handler = which < 0 ? ButtonHandler[-which - 1] : ItemHandler;
			handler?.Invoke(this, new DialogClickEventArgs(which));
			Dismiss();
		}

		internal override void Describe(List<string> lines)
		{
			if (Message != null)
				lines.Add("  message: " + TextView.Quote(Message));
			for (int i = 0; Items != null && i < Items.Length; i++)
				lines.Add("  item " + i + ": " + TextView.Quote(Items[i]));
			var buttons = new List<string>();
			for (int i = 0; i < 3; i++)
				if (ButtonText[i] != null)
					buttons.Add(ButtonNames[i] + " " + TextView.Quote(ButtonText[i]));
			if (buttons.Count > 0)
				lines.Add("  buttons: " + string.Join(", ", buttons));
		}

		public partial class Builder : Java.Lang.Object
		{
			readonly AlertDialog dialog;

			public Builder(Context context) : this(context, 0) { }

			public Builder(Context context, int themeResId)
			{
				dialog = new AlertDialog(context, themeResId);
				Context = context;
			}

			public Context Context { get; }

			Builder Button(int index, string text, EventHandler<DialogClickEventArgs> handler)
			{
				dialog.ButtonText[index] = text;
				dialog.ButtonHandler[index] = handler;
				return this;
			}

			public Builder SetTitle(string title) { dialog.SetTitle(title); return this; }
			public Builder SetTitle(int titleId) => SetTitle(Context.GetString(titleId));
			public Builder SetMessage(string message) { dialog.Message = message; return this; }
			public Builder SetMessage(int messageId) => SetMessage(Context.GetString(messageId));
			public Builder SetView(View view) { dialog.SetView(view); return this; }
			public Builder SetView(int layoutResId) => SetView(LayoutInflater.From(Context).Inflate(layoutResId, null));
			/// <summary>
			/// The icon is dropped here; Android's builder shows it beside the title.
			/// </summary>
			public Builder SetIcon(int iconId) => this;
			public Builder SetIcon(Drawable icon) => this;
			public Builder SetCancelable(bool cancelable) { dialog.Cancelable = cancelable; return this; }
			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(0, text, handler);
			public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(0, Context.GetString(textId), handler);
			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(1, text, handler);
			public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(1, Context.GetString(textId), handler);
			public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(2, text, handler);
			public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(2, Context.GetString(textId), handler);
			public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { dialog.Items = items; dialog.ItemHandler = handler; return this; }
			public Builder SetItems(int itemsId, EventHandler<DialogClickEventArgs> handler) => SetItems(Context.Resources.GetStringArray(itemsId), handler);
			public Builder SetOnDismissListener(IDialogInterfaceOnDismissListener listener) { dialog.SetOnDismissListener(listener); return this; }
			public Builder SetOnCancelListener(IDialogInterfaceOnCancelListener listener) { dialog.SetOnCancelListener(listener); return this; }
			/// <summary>
			/// Returns the same dialog on every call; Android's Create builds a new AlertDialog
			/// each time.
			/// </summary>
			public AlertDialog Create() => dialog;

			public AlertDialog Show()
			{
				dialog.Show();
				return dialog;
			}
		}
	}

	public partial class ProgressDialog : AlertDialog
	{
		public ProgressDialog(Context context) : base(context) { }
		public ProgressDialog(Context context, int theme) : base(context, theme) { }

		public bool Indeterminate { get; set; }

		public override void SetMessage(string message) => base.SetMessage(message);

		public static ProgressDialog Show(Context context, string title, string message) => Show(context, title, message, false, false);
		public static ProgressDialog Show(Context context, string title, string message, bool indeterminate) => Show(context, title, message, indeterminate, false);

		public static ProgressDialog Show(Context context, string title, string message, bool indeterminate, bool cancelable)
		{
			var d = new ProgressDialog(context) { Indeterminate = indeterminate };
			d.SetTitle(title);
			d.SetMessage(message);
			d.SetCancelable(cancelable);
			d.Show();
			return d;
		}
	}
}
