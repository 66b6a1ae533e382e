// Stands in for the phone's launcher, host side: starts an app assembly on a data folder as one
// device, in its own AssemblyLoadContext (its own copy of the app, Mono.Android and the app's
// other dependencies, so two or three phones run in one process), and talks to it with strings.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;

namespace Android.Launcher
{
	public static class Launcher
	{
		// Starts the app's launcher activity; the phone's first screen is in Screen.
		public static Phone Start(string appAssemblyPath, string dataDir)
		{
			return new Phone(Path.GetFullPath(appAssemblyPath), Path.GetFullPath(dataDir));
		}
	}

	public sealed class Phone : IDisposable
	{
		readonly Func<string, string> run;
		readonly Action stop;

		internal Phone(string appPath, string dataDir)
		{
			var context = new DeviceLoadContext(appPath);
			var host = context.LoadFromAssemblyName(new AssemblyName("Mono.Android")).GetType("Android.App.DeviceHost", true);
			const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static;
			var start = host.GetMethod("Start", flags).CreateDelegate<Func<string, string, string>>();
			run = host.GetMethod("Run", flags).CreateDelegate<Func<string, string>>();
			stop = host.GetMethod("Stop", flags).CreateDelegate<Action>();
			Screen = start(appPath, dataDir);
		}

		// The screen after the last command.
		public string Screen { get; private set; }

		// Runs one launcher command (PLAN.md "The launcher") and returns the screen after it.
		public string Run(string command)
		{
			return Screen = run(command);
		}

		public void Dispose()
		{
			stop();
		}
	}

	// Loads a device's assemblies from the app's folder (or the launcher's), never sharing them.
	class DeviceLoadContext : AssemblyLoadContext
	{
		readonly string[] dirs;
		readonly AssemblyDependencyResolver resolver;

		internal DeviceLoadContext(string appPath) : base("device " + appPath)
		{
			dirs = new[] { Path.GetDirectoryName(appPath), Path.GetDirectoryName(typeof(DeviceLoadContext).Assembly.Location) };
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
