// Stands in for the phone's launcher, host side: starts an app assembly on a data folder as one
// device, in its own child process (the stubs/Android.Launcher program, with HOME set to the data
// folder, so every static of the app and of this stand-in is the phone's own), and talks to it
// with the launcher's commands over standard input and output.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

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
		// The line the launcher program prints after each screen.
		public const string EndOfScreen = "-- end of screen --";

		readonly Process process;

		internal Phone(string appPath, string dataDir)
		{
			var start = new ProcessStartInfo("dotnet") {
				UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true,
				StandardInputEncoding = new UTF8Encoding(false), StandardOutputEncoding = Encoding.UTF8
			};
			foreach (string arg in new[] { Program(), "--data", dataDir, "--app", appPath })
				start.ArgumentList.Add(arg);
			start.Environment["HOME"] = dataDir;
			start.Environment.Remove("XDG_CONFIG_HOME");
			process = Process.Start(start);
			Screen = Read();
		}

		// The screen after the last command.
		public string Screen { get; private set; }

		// Runs one launcher command (PLAN.md "The launcher") and returns the screen after it.
		public string Run(string command)
		{
			process.StandardInput.WriteLine(command.Replace('\n', ' '));
			return Screen = Read();
		}

		// The lines up to the end-of-screen marker, without the program's echo of the command.
		string Read()
		{
			var screen = new StringBuilder();
			string line;
			while ((line = process.StandardOutput.ReadLine()) != null && line != EndOfScreen)
			{
				if (screen.Length > 0 || !line.StartsWith("> "))
					screen.Append(line).Append('\n');
			}
			return line == null ? screen.Append("! the phone's process has ended\n").ToString() : screen.ToString();
		}

		// Ends the phone: its standard input closes (the program quits), then its process is ended
		// by its id if it has not.
		public void Dispose()
		{
			try { process.StandardInput.Close(); } catch (IOException) { }
			if (!process.WaitForExit(3000))
			{
				try { Process.GetProcessById(process.Id).Kill(); } catch (ArgumentException) { } catch (InvalidOperationException) { }
				process.WaitForExit();
			}
			process.Dispose();
		}

		// The launcher program: beside this assembly, else built in the repository's stubs folder.
		static string Program()
		{
			string here = Path.GetDirectoryName(typeof(Phone).Assembly.Location);
			string path = Path.Combine(here, "Android.Launcher.dll");
			for (var dir = new DirectoryInfo(here); !File.Exists(Path.ChangeExtension(path, ".runtimeconfig.json")) && dir != null; dir = dir.Parent)
				path = Path.Combine(dir.FullName, "stubs", "Android.Launcher", "bin", "Debug", "net10.0", "Android.Launcher.dll");
			return File.Exists(path) ? path : throw new FileNotFoundException("build stubs/Android.Launcher first", path);
		}
	}
}
