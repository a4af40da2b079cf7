/*
 * Runs hs.exe from the hs folder under the home directory, without a window, and returns
 * everything it writes to standard output. Standard error is collected asynchronously while
 * standard output is read to the end on the calling thread. A non-zero exit code becomes an
 * exception that carries the arguments and both streams. The home directory comes from HS_HOME, or
 * from the running assembly's folder when that variable is unset.
 */
using Serilog;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace AlsaRo
{
	public class HSToolCaller
	{
		const string hsPath = @"hs\hs.exe";

		public static string RunHSTK(string args)
		{
			var procStartInfo = new ProcessStartInfo();

			string output = null;
            string error = "";

			string homeDir = getHomeDir();

			Log.Information("Invoking hs.exe {0}", args);

			procStartInfo.FileName = homeDir + @"\" + hsPath;
			procStartInfo.Arguments = args ?? "";
			procStartInfo.UseShellExecute = false;
			procStartInfo.RedirectStandardOutput = true;
			procStartInfo.RedirectStandardError = true;
			procStartInfo.CreateNoWindow = true;

			var proc = new Process();

			proc.StartInfo = procStartInfo;

            //Capture stdErr
            proc.ErrorDataReceived += (sender, e) => 
            {
                // Lines are joined with no separator. The final event at end of stream carries
                // null, which appends nothing.
                error += e.Data;
            };

            using (proc)
			{

				proc.Start();

                // Reading stderr asynchronously means the child cannot stall on a full error pipe
                // while stdout is being read to the end.
                proc.BeginErrorReadLine();

                using (var stream = proc.StandardOutput)
				{
					output = stream.ReadToEnd();
				}

				// The exit code can only be read after the process has exited.
				proc.WaitForExit();

				Log.Information("Output: {0}", output);

				if (proc.ExitCode != 0)
				{
					throw new Exception(string.Format("Error executing command: hs {0}, Exit code: {1}, Output: {2}, Error: {3}", args, proc.ExitCode, output, error));
				}

			}

			return output;
		}

		public static string getHomeDir()
		{
			String homeDir = Environment.GetEnvironmentVariable("HS_HOME");

			if (homeDir == null)
			{
				Uri uri = new Uri(Assembly.GetExecutingAssembly().CodeBase);
				FileInfo info = new FileInfo(uri.LocalPath);
				homeDir = info.Directory.FullName;
			}

			Log.Verbose("Home dir: {0}", homeDir);
			return homeDir;
		}
	}
}
