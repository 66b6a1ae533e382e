// Stands in for the phone itself: one device per load context (its statics are the phone's state),
// booting the app, keeping the activity back stack, dialogs, toasts and menus, and the launcher's
// side: running one command of PLAN.md's list on the UI thread and showing the screen as text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace Android.App
{
	static class Device
	{
		internal static string DataDir, PackageName;
		internal static Assembly App;
		internal static Type[] AppTypes = new Type[0];
		internal static Application Application;
		internal static Resources Resources = new Resources();
		internal static AssetManager Assets = new AssetManager();
		internal static readonly List<Activity> Stack = new List<Activity>();
		internal static readonly List<Dialog> Dialogs = new List<Dialog>();
		// Shown once on the next screen: toasts, intents for other apps, errors.
		internal static readonly List<string> News = new List<string>();
		internal static Menu ContextMenu;
		internal static bool InBackground;
		// The intent for another app (camera, gallery, ...) waiting for its answer, and who asked.
		internal static Intent PendingIntent;
		internal static Activity PendingCaller;
		internal static int PendingRequestCode;
		internal static readonly Dictionary<string, Func<Context, Java.Lang.Object>> Services = new Dictionary<string, Func<Context, Java.Lang.Object>> {
			[Context.LayoutInflaterService] = c => new LayoutInflater(c)
		};
		// Launcher commands of the device's other parts (tab, pick, contact, sim, gps, online, offline).
		internal static readonly Dictionary<string, Action<string>> Commands = new Dictionary<string, Action<string>>();

		internal static Activity Top => Stack.LastOrDefault();

		// The dialogs on the screen: shown, not hidden, and over the top activity.
		internal static IEnumerable<Dialog> Shown => Dialogs.Where(d => !d.Hidden && (d.Context == Top || !(d.Context is Activity)));

		internal static Java.IO.File Folder(string name)
		{
			string path = System.IO.Path.Combine(DataDir, name);
			Directory.CreateDirectory(path);
			return new Java.IO.File(path);
		}

		internal static void Note(string line)
		{
			lock (News)
				News.Add(line);
		}

		internal static void Toast(string text) => Note("toast: " + TextView.Quote(text ?? ""));

		internal static void Crash(Exception e)
		{
			Note("! crash: " + e.GetType().Name + ": " + e.Message);
			Log("E", "AndroidRuntime", e.ToString());
			Runtime.AndroidEnvironment.Raise(e);
		}

		internal static int Log(string level, string tag, string msg)
		{
			lock (News)
				File.AppendAllText(System.IO.Path.Combine(DataDir, "log.txt"), DateTime.Now.ToString("HH:mm:ss.fff") + " " + level + "/" + tag + ": " + msg + "\n");
			return 0;
		}

		internal static void Boot(string appPath, string dataDir)
		{
			DataDir = dataDir;
			Directory.CreateDirectory(dataDir);
			// Environment.SpecialFolder.Personal is $HOME/Documents, in the data folder (one phone a process).
			System.Environment.SetEnvironmentVariable("HOME", dataDir);
			Directory.CreateDirectory(System.IO.Path.Combine(dataDir, "Documents"));
			AppContext.SetData("Android.Net.Online", DeviceState.Get("online")); // the network, for the process's other stand-ins (jabber-net)
			App = AssemblyLoadContext.GetLoadContext(typeof(Device).Assembly).LoadFromAssemblyPath(appPath);
			try { AppTypes = App.GetTypes(); } catch (ReflectionTypeLoadException e) { AppTypes = e.Types.Where(t => t != null).ToArray(); }
			Res.Load(App, System.IO.Path.GetDirectoryName(appPath));
			string manifest = Res.Find("AndroidManifest.xml");
			PackageName = (manifest != null ? (string)XDocument.Load(manifest).Root.Attribute("package") : null) ?? App.GetName().Name.ToLowerInvariant();
			Looper.MainLooper = new Looper("main");
			Looper.MainLooper.Send(() => {
				try
				{
					var appType = AppTypes.FirstOrDefault(t => t.IsDefined(typeof(ApplicationAttribute), false) && typeof(Application).IsAssignableFrom(t));
					var ctor = appType?.GetConstructor(new[] { typeof(IntPtr), typeof(Runtime.JniHandleOwnership) });
					Application = appType == null ? new Application() : (Application)(ctor != null ? ctor.Invoke(new object[] { IntPtr.Zero, Runtime.JniHandleOwnership.DoNotTransfer }) : Activator.CreateInstance(appType, true));
					Application.OnCreate();
					var main = AppTypes.FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
					if (main == null)
						Note("! no activity has MainLauncher = true");
					else
						StartActivity(new Intent(Application, main), null, -1);
				}
				catch (Exception e)
				{
					Crash(e);
				}
				return 0;
			});
		}

		internal static void StartActivity(Intent intent, Activity caller, int requestCode)
		{
			Looper.MainLooper.Post(() => Launch(intent, caller, requestCode), 0, null);
		}

		static bool NoHistory(Activity a)
		{
			return a.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true || (a.Intent != null && a.Intent.Flags.HasFlag(ActivityFlags.NoHistory));
		}

		static void Launch(Intent intent, Activity caller, int requestCode)
		{
			InBackground = false;
			if (intent.Component == null)
			{
				// Another app's activity: the top one pauses until that app ends (back, or the pick that answers it).
				if (Top != null && Top.Resumed)
					Pause(Top);
				// Another app's activity is only recorded and noted here, not resolved to any app,
				// and the covered activity is paused but not stopped. On a device, a full-screen
				// activity of another app would also stop it (onStop). EndOtherApp then resumes it
				// with no onRestart or onStart.
				PendingIntent = intent;
				PendingCaller = caller;
				PendingRequestCode = requestCode;
				Note("intent: " + intent);
				return;
			}
			var existing = Stack.LastOrDefault(x => x.GetType() == intent.Component && !x.IsFinishing);
			if (existing != null && (intent.Flags & (ActivityFlags.ClearTop | ActivityFlags.ReorderToFront)) != 0)
			{
				if (intent.Flags.HasFlag(ActivityFlags.ClearTop))
				{
					while (Top != existing)
						Destroy(Top);
					if (!intent.Flags.HasFlag(ActivityFlags.SingleTop))
						Destroy(existing);
				}
				else
				{
					// With ReorderToFront, the activity that loses the top is only paused, never
					// stopped. On a device, an activity covered by another full-screen one also
					// gets onStop.
					if (Top != existing && Top.Resumed)
						Pause(Top);
					Stack.Remove(existing);
					Stack.Add(existing);
				}
				if (!existing.Destroyed)
				{
					existing.OnNewIntent(intent);
					Show(existing);
					return;
				}
			}
			var previous = Top;
			if (previous != null && previous.Resumed)
				Pause(previous);
			var a = (Activity)Activator.CreateInstance(intent.Component, true);
			a.Intent = intent;
			string label = intent.Component.GetCustomAttribute<ActivityAttribute>()?.Label;
			try { a.Title = Res.Text(label); } catch (Resources.NotFoundException) { a.Title = label; }
			a.Caller = caller;
			a.RequestCode = requestCode;
			Stack.Add(a);
			a.OnCreate(null);
			if (!a.IsFinishing)
			{
				a.OnStart();
				Resume(a);
			}
			if (previous != null && !previous.Destroyed)
			{
				previous.OnStop();
				if (NoHistory(previous))
					Destroy(previous);
			}
		}

		static void Pause(Activity a)
		{
			a.Resumed = false;
			a.OnPause();
		}

		static void Resume(Activity a)
		{
			a.OnResume();
			a.Resumed = true;
			if (a.OptionsMenu == null)
				CreateOptionsMenu(a);
		}

		// Brings a stopped activity back to the front.
		static void Show(Activity a)
		{
			if (a.Resumed)
				return;
			a.OnRestart();
			a.OnStart();
			Resume(a);
		}

		static void Destroy(Activity a)
		{
			if (a.Resumed)
				Pause(a);
			Stack.Remove(a);
			a.OnStop();
			a.OnDestroy();
			a.Destroyed = true;
			Dialogs.RemoveAll(d => d.Context == a);
		}

		internal static void Finish(Activity a)
		{
			if (a.Destroyed)
				return;
			bool top = a == Top;
			if (a.Resumed)
				Pause(a);
			Stack.Remove(a);
			if (a.Caller != null && a.RequestCode >= 0 && !a.Caller.Destroyed)
				a.Caller.OnActivityResult(a.RequestCode, a.ResultCode, a.ResultData);
			if (top && Top != null)
				Show(Top);
			Destroy(a);
		}

		// The other app ends: its answer goes to the activity that asked, then the top activity resumes.
		internal static void EndOtherApp(Result resultCode, Intent data)
		{
			var caller = PendingCaller;
			PendingIntent = null;
			PendingCaller = null;
			if (caller != null && PendingRequestCode >= 0 && !caller.Destroyed)
				caller.OnActivityResult(PendingRequestCode, resultCode, data);
			if (Top != null && !Top.Resumed && !Top.IsFinishing)
				Resume(Top);
		}

		internal static void MoveToBack()
		{
			// The app going to the back only pauses the top activity and sets InBackground. On a
			// device, an activity that is no longer visible is also stopped (onStop).
			if (Top != null && Top.Resumed)
				Pause(Top);
			InBackground = true;
		}

		internal static void CreateOptionsMenu(Activity a)
		{
			var menu = new Menu(a);
			a.OptionsMenu = a.OnCreateOptionsMenu(menu) && a.OnPrepareOptionsMenu(menu) ? menu : new Menu(a);
		}

		internal static void OpenContextMenu(View view, IContextMenuContextMenuInfo info)
		{
			if (view.CreateContextMenu == null)
				throw new CommandException("no context menu is registered for this view");
			var menu = new Menu(view.Context) { Owner = view };
			view.CreateContextMenu(menu, view, info);
			foreach (var item in menu.Items)
				item.MenuInfo = info;
			ContextMenu = menu.Size() > 0 ? menu : null;
		}

		internal static void SelectMenuItem(Menu menu, MenuItem item)
		{
			if (!item.IsEnabled || !item.IsVisible)
				throw new CommandException("menu item is disabled or hidden");
			if (menu.Owner != null)
			{
				ContextMenu = null;
				menu.Owner.ContextItemSelected?.Invoke(item);
			}
			else
				Top.OnOptionsItemSelected(item);
		}
	}

	class CommandException : Exception
	{
		internal CommandException(string message) : base(message)
		{
		}
	}

	// The launcher's entry into this device (reached by reflection from another load context, with
	// strings only): start the app, run a command, stop.
	static class DeviceHost
	{
		static string Start(string appPath, string dataDir)
		{
			Device.Boot(appPath, dataDir);
			return Settle();
		}

		static void Stop()
		{
			Looper.MainLooper?.Quit();
		}

		static string Run(string line)
		{
			try
			{
				return Execute(line);
			}
			catch (TimeoutException)
			{
				return "! ANR: the UI thread does not answer\n";
			}
		}

		static string Execute(string line)
		{
			line = line.Trim();
			string[] words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
			string cmd = words.Length > 0 ? words[0] : "screen";
			if (cmd == "wait")
			{
				Thread.Sleep(int.Parse(words[1]));
				return Settle();
			}
			Looper.MainLooper.Send(() => {
				try
				{
					Execute(cmd, words.Length > 1 ? words[1] : null, words.Length > 2 ? words[2] : null, line);
				}
				catch (CommandException e)
				{
					Device.Note("! " + line + ": " + e.Message);
				}
				catch (Exception e)
				{
					Device.Crash(e);
				}
				return 0;
			}, Timeout);
			return Settle();
		}

		const int Timeout = 20000;

		// Waits until the UI thread has nothing due, then shows the screen.
		static string Settle()
		{
			var deadline = DateTime.UtcNow.AddMilliseconds(Timeout);
			for (int quiet = 0; quiet < 3 && DateTime.UtcNow < deadline; )
			{
				Thread.Sleep(20);
				quiet = Looper.MainLooper.IsIdle && ThreadPool.PendingWorkItemCount == 0 ? quiet + 1 : 0;
			}
			try
			{
				return Looper.MainLooper.Send(Screen.Show, Timeout);
			}
			catch (TimeoutException)
			{
				return "! ANR: the UI thread does not answer\n";
			}
		}

		static void Execute(string cmd, string arg, string rest, string line)
		{
			var top = Device.Top;
			switch (cmd)
			{
				case "screen":
					break;
				case "click":
					var pressed = Pressable(arg);
					if (rest != "right" || !pressed.DispatchTouch(MotionEventActions.Down, pressed.Right))
						pressed.PerformClick();
					break;
				case "longclick":
					Pressable(arg).PerformLongClick();
					break;
				case "touch":
					Pressable(arg).DispatchTouch(rest == "up" ? MotionEventActions.Up : MotionEventActions.Down, 0);
					break;
				case "type":
					var field = Find(arg);
					if (field is SearchView search)
						search.SetQuery(rest ?? "", false);
					else
					{
						var text = field as TextView ?? throw new CommandException(arg + " is not a text field");
						text.Text = rest ?? "";
						text.SetSelection(text.Text.Length);
					}
					break;
				case "cursor":
					var edited = Find(arg) as TextView ?? throw new CommandException(arg + " is not a text field");
					if (!int.TryParse(rest, out int at) || at < 0 || at > edited.Text.Length)
						throw new CommandException("no position " + rest + " in " + arg);
					edited.SetSelection(at);
					break;
				case "key":
					if (!Enum.TryParse(rest, true, out ImeAction action))
						throw new CommandException("no key " + rest);
					(Find(arg) as TextView ?? throw new CommandException(arg + " is not a text field")).OnEditorAction(action);
					break;
				case "item":
				case "longitem":
					var list = Find(arg) as AdapterView ?? throw new CommandException(arg + " is not a list");
					int n = int.Parse(rest);
					if (n < 0 || n >= list.ChildCount)
						throw new CommandException(arg + " has no item " + n);
					InView(list, n);
					if (cmd == "item")
						list.PerformItemClick(list.GetChildAt(n), n, list.Adapter.GetItemId(n));
					else
						list.PerformItemLongClick(n);
					break;
				case "contextmenu":
					var target = Find(arg);
					if (rest != null && target is AdapterView adapterView)
					{
						int i = int.Parse(rest);
						InView(adapterView, i);
						Device.OpenContextMenu(adapterView, new AdapterView.AdapterContextMenuInfo(adapterView.GetChildAt(i), i, adapterView.Adapter.GetItemId(i)));
					}
					else
						Device.OpenContextMenu(target, null);
					break;
				case "scroll":
					(Find(arg) as AdapterView ?? throw new CommandException(arg + " is not a list")).ScrollTo(int.Parse(rest));
					break;
				case "menu":
					var menu = Device.ContextMenu ?? top?.OptionsMenu ?? throw new CommandException("no menu");
					var item = menu.Named(arg);
					if (item == null && menu.Owner == null && arg == "home" && top.ActionBar.HomeAsUp)
						item = (MenuItem)new Menu(top).Add(0, Android.Resource.Id.Home, 0, "home");
					Device.SelectMenuItem(menu, item ?? throw new CommandException("no menu item " + arg));
					break;
				case "dialog":
					var dialog = Device.Shown.LastOrDefault() as AlertDialog ?? throw new CommandException("no alert dialog");
					int which = arg == "item" ? int.Parse(rest) : -Array.IndexOf(AlertDialog.ButtonNames, arg) - 1;
					if (which == 0 && arg != "item" || (which < 0 ? dialog.ButtonText[-which - 1] == null : dialog.Items == null || which >= dialog.Items.Length))
						throw new CommandException("the dialog has no " + arg + " " + rest);
					dialog.Press(which);
					break;
				case "back":
					// If nothing else takes back, the top activity gets a single key-down event
					// through OnKeyDown and no key-up, unlike a device, which sends both.
					var open = Device.Shown.LastOrDefault();
					if (Device.PendingIntent != null)
						Device.EndOtherApp(Result.Canceled, null);
					else if (Device.ContextMenu != null)
						Device.ContextMenu = null;
					else if (open != null)
					{
						if (open.Cancelable)
							open.Cancel();
					}
					else
						top?.OnKeyDown(Keycode.Back, new KeyEvent(KeyEventActions.Down, Keycode.Back));
					break;
				default:
					if (!Device.Commands.TryGetValue(cmd, out var command))
						throw new CommandException("unknown command");
					command(line.Substring(cmd.Length).Trim());
					break;
			}
		}

		// The view the launcher names by its id, on the open dialog if there is one, else on the top
		// activity (content and action bar); "ID/N/ID2" is the view ID2 in child N of that view (as the
		// screen lists them: a list's item N), for views without an id of their own or with another's.
		internal static View Find(string name)
		{
			var path = (name ?? "").Split('/');
			int id = name == null ? 0 : Res.Id("id", path[0]);
			if (id == 0)
				throw new CommandException("no id " + name);
			var dialog = Device.Shown.LastOrDefault();
			var view = dialog != null ? dialog.FindViewById(id) : Device.Top?.FindViewById(id);
			foreach (var n in path.Skip(1))
			{
				bool child = int.TryParse(n, out int i);
				if (child && view is AdapterView list)
					InView(list, i);
				view = child ? (view as ViewGroup)?.GetChildAt(i) : view?.FindViewById(Res.Id("id", n));
			}
			return view ?? throw new CommandException("no view " + name + (dialog != null ? " on the dialog" : " on the screen"));
		}

		// A finger reaches only the rows in a list's window (`scroll` moves it).
		static void InView(AdapterView list, int row)
		{
			if (row < list.FirstVisiblePosition || row > list.LastVisiblePosition)
				throw new CommandException("item " + row + " is not in view (rows " + list.FirstVisiblePosition + "-" + list.LastVisiblePosition + ")");
		}

		static View Pressable(string name)
		{
			var view = Find(name);
			if (!view.IsShown || !view.Enabled)
				throw new CommandException(name + " is " + (view.Enabled ? "not shown" : "disabled"));
			return view;
		}
	}
}
