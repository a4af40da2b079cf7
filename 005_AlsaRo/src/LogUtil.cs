/*
 * Points the global Serilog logger at daily files under local application data, capped at 1 GiB
 * each with seven files kept, then logs the resolved hs home directory.
 */
using Serilog;
using Serilog.Events;
using System;

namespace AlsaRo
{
	public class LogUtil
	{

		public static void InitLogging(string logFileName) {

			var appDataDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
			// The Information minimum level takes precedence over the sink's Verbose setting, so
			// Log.Verbose calls such as the one in getHomeDir are dropped.
			Log.Logger = new LoggerConfiguration()
				.MinimumLevel.Information()
				.WriteTo.File(appDataDir + @"/Dalvara/Dalvara Plugin/logs/"+logFileName, LogEventLevel.Verbose, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}", fileSizeLimitBytes:1073741824, retainedFileCountLimit:7, rollingInterval:RollingInterval.Day)
				.CreateLogger();

            Log.Information("Home dir: {0}", HSToolCaller.getHomeDir());
        }

	}

}
