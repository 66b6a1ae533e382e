// Stands in for the phone's home screen: starts the app on a data folder (one folder per phone)
// and reads launcher commands from standard input, printing the screen after each.
//   dotnet run --project stubs/Android.Launcher -- --data DIR [--app PATH]
using System;
using System.IO;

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
			app = app ?? DefaultApp();
			if (!File.Exists(app))
			{
				Console.Error.WriteLine("no app assembly at " + app + " (build 001_GEMAndroid/Gem.Droid.csproj, or give --app)");
				return 2;
			}
			using (var phone = Launcher.Start(app, data))
			{
				Console.Write(phone.Screen);
				string line;
				while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
				{
					if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
						continue;
					Console.WriteLine("> " + line.Trim());
					Console.Write(phone.Run(line));
				}
			}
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
}
