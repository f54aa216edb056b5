using System;
using System.Diagnostics;
using System.IO;

namespace TidyCmd.Tests
{
	/// <summary>
	/// A fresh folder to run the built TidyCmd.exe in, under mono, with HOME inside it.
	/// </summary>
	public class TidyRun
	{
		public String mDir = Path.Combine(Path.GetTempPath(), "tidytest-" + Guid.NewGuid().ToString("N"));
		public String mOut;
		public String mErr;
		public Int32 mExitCode;
		/// <summary>
		/// The HTML_TIDY config file of later runs.
		/// </summary>
		public String mEnvConfig;

		public TidyRun()
		{
			Directory.CreateDirectory(Path.Combine(mDir, "home"));
		}

		/// <summary>
		/// Writes a file under the folder, making its subfolder, and returns its full path.
		/// </summary>
		public String Write(String name, String text)
		{
			String path = Path.Combine(mDir, name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
			return path;
		}

		public String Read(String name)
		{
			return File.ReadAllText(Path.Combine(mDir, name));
		}

		/// <summary>
		/// Runs TidyCmd.exe with args in the folder, and keeps its output and exit code.
		/// </summary>
		public TidyRun Run(params String[] args)
		{
			String exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TidyCmd.exe");
			ProcessStartInfo start = new ProcessStartInfo("mono")
			{
				Arguments = "\"" + exe + "\" " + String.Join(" ", Array.ConvertAll(args, arg => "\"" + arg + "\"")),
				WorkingDirectory = mDir,
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			};
			start.EnvironmentVariables["MONO_IOMAP"] = "all";
			start.EnvironmentVariables["HOME"] = Path.Combine(mDir, "home");
			start.EnvironmentVariables.Remove("HTML_TIDY");
			if (mEnvConfig != null)
				start.EnvironmentVariables["HTML_TIDY"] = mEnvConfig;
			using (Process process = Process.Start(start))
			{
				System.Threading.Tasks.Task<String> err = process.StandardError.ReadToEndAsync();
				mOut = process.StandardOutput.ReadToEnd();
				mErr = err.Result;
				process.WaitForExit();
				mExitCode = process.ExitCode;
			}
			return this;
		}
	}
}
