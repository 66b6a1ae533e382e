// Stands in for the phone's home screen: starts the app on a data folder (one folder, and one
// process, per phone) and reads launcher commands from standard input, printing the screen after
// each, then the line "-- end of screen --" (Android.Launcher.Phone reads up to it).
//   dotnet run --project stubs/Android.Launcher -- --data DIR [--app PATH]
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;

namespace Android.Launcher
{
	static class Program
	{
		static int Main(string[] args)
		{
			string data = null, app = null;
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				if (args[i] == "--data")
					data = args[i + 1];
				else if (args[i] == "--app")
					app = args[i + 1];
			}
			if (data == null)
			{
				Console.Error.WriteLine("usage: Android.Launcher --data DIR [--app PATH]");
				return 2;
			}
			app = Path.GetFullPath(app ?? DefaultApp());
			if (!File.Exists(app))
			{
				Console.Error.WriteLine("no app assembly at " + app + " (build 001_GEMAndroid/Gem.Droid.csproj, or give --app)");
				return 2;
			}
			// The screens go to standard output; what the app itself writes to the console goes to the
			// device's log, as on a phone (DIR/stdout.txt).
			var screen = Console.Out;
			Directory.CreateDirectory(data);
			Console.SetOut(new StreamWriter(Path.Combine(data, "stdout.txt"), true) { AutoFlush = true });
			// The device (the app, Mono.Android and the app's other dependencies) in its own load context.
			var host = new DeviceLoadContext(app).LoadFromAssemblyName(new AssemblyName("Mono.Android")).GetType("Android.App.DeviceHost", true);
			const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static;
			var run = host.GetMethod("Run", flags).CreateDelegate<Func<string, string>>();
			screen.Write(host.GetMethod("Start", flags).CreateDelegate<Func<string, string, string>>()(app, Path.GetFullPath(data)));
			screen.WriteLine(Phone.EndOfScreen);
			string line;
			while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
			{
				if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
					continue;
				screen.WriteLine("> " + line.Trim());
				screen.Write(run(line));
				screen.WriteLine(Phone.EndOfScreen);
			}
			host.GetMethod("Stop", flags).CreateDelegate<Action>()();
			return 0;
		}

		// The app's build output, found from the repository root above this program.
		static string DefaultApp()
		{
			var dir = new DirectoryInfo(AppContext.BaseDirectory);
			while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Gem.sln")))
				dir = dir.Parent;
			string root = dir?.FullName ?? Directory.GetCurrentDirectory();
			return Path.Combine(root, "001_GEMAndroid", "bin", "Debug", "net10.0", "Gem.Droid.dll");
		}
	}

	// Loads the device's assemblies from the app's folder (or the launcher's).
	class DeviceLoadContext : AssemblyLoadContext
	{
		readonly string[] dirs;
		readonly AssemblyDependencyResolver resolver;

		internal DeviceLoadContext(string appPath) : base("device " + appPath)
		{
			dirs = new[] { Path.GetDirectoryName(appPath), AppContext.BaseDirectory };
			try { resolver = new AssemblyDependencyResolver(appPath); } catch (Exception) { }
		}

		protected override Assembly Load(AssemblyName name)
		{
			foreach (var dir in dirs)
			{
				string path = Path.Combine(dir, name.Name + ".dll");
				if (File.Exists(path))
					return LoadFromAssemblyPath(path);
			}
			string resolved = resolver?.ResolveAssemblyToPath(name);
			return resolved != null ? LoadFromAssemblyPath(resolved) : null;
		}
	}
}
