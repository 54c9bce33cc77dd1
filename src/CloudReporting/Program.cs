/*
 * Entry point of the reporting command. It parses the arguments into static fields, exiting on
 * invalid ones. It then sets up logging and starts the application lock thread. Next it loads the
 * YAML configuration and runs CloudReporting with the chosen email type and mode. Any exception
 * ends the process with exit code 1. The finally block always signals the lock thread and waits
 * for it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using log4net;
using CommandLine;
using Dorrevio.Net.Managers.CloudReporting;

namespace Dorrevio.Service.CloudReporting
{
	class Program
	{
		private static readonly ILog log = LogManager.GetLogger(typeof (Program));

		/// <summary>
		/// Stays null when -c is omitted, which makes Main fall back to GetAppConfig through the ??
		/// operator.
		/// </summary>
		private static string _mConfigName = null;

		private static bool _mVerbose = false;
		private static bool _mDebug = false;
		/// <summary>
		/// These defaults hold until ParseOptions overwrites them.
		/// </summary>
		private static Dorrevio.Net.Utility.RunMode _mMode = Dorrevio.Net.Utility.RunMode.Interactive;
		private static Options _mOptions;
    
		private static CloudReportingManager.EmailType _mEmailType = CloudReportingManager.EmailType.Daily;
		private static string _mReport = "";

		public static Thread singleton;

		private static void ParseOptions(Options _opts)
		{
			_mOptions = _opts;


			_mEmailType = CloudReportingManager.EmailType.Daily;
			_mReport = _opts.Report;
			// Comparing lowercase forms lets "Weekly" or "DAILY" through.
			if (string.IsNullOrEmpty(_mReport) || ((_mReport.ToLower() != "daily") && (_mReport.ToLower() != "weekly")))
			{
				log.Fatal("Invalid report argument: '" + _mReport + "' at position 0, Please specify 'weekly' or 'daily' ");
				Environment.Exit(1);
			}
			if (_mReport.ToLower() == "weekly")
			{
				_mEmailType = CloudReportingManager.EmailType.Weekly;
			}

			_mConfigName = _opts.ConfigName;

			if (! string.IsNullOrEmpty(_mConfigName) && ! File.Exists(_mConfigName))
			{
				log.Fatal("No such file exists " + _mConfigName);
				Environment.Exit(1);
			}

			_mVerbose = _opts.Verbose;
			_mDebug = _opts.Debug;

			// Counting the set flags catches any pair, for example --dryrun with --force gives 2
			// and exits. Setting none of them gives Interactive.
			bool[] opts = { _opts.DryRun, _opts.Force, _opts.Interactive };
			if (opts.Count(o => o) > 1)
			{
				string msg = "Conflicting options. Specify only one of --dryrun, --force, or --interactive. --interactive is the default.";
				Console.Error.WriteLine(msg);
				Environment.Exit(1);
			}
			else if (_opts.DryRun)
			{
				_mMode = Dorrevio.Net.Utility.RunMode.DryRun;
			}
			else if (_opts.Interactive)
			{
				_mMode = Dorrevio.Net.Utility.RunMode.Interactive;
			}
			else if (_opts.Force)
			{
				_mMode = Dorrevio.Net.Utility.RunMode.NonInteractive;
			}
			else
			{
				_mMode = Dorrevio.Net.Utility.RunMode.Interactive;
			}

			if (_mDebug)
			{
				// Console.WriteLine is used here because the console log level is raised only
				// after parsing.
				Console.WriteLine($"Report: {_mEmailType} Config Name: {_mConfigName} Verbose: {_mVerbose} Debug: {_mDebug} Mode: {_mMode}");
			}
		}
		    
		private static void ParseError(IEnumerable<Error> _errs)
		{
			Dorrevio.Net.Utility.DorrevioUtil.ParseError(_errs);
		}

		private static void ParseArguments(string[] _args)
		{
			Parser.Default.ParseArguments<Options>(_args)
			.WithParsed<Options>(ParseOptions)
			.WithNotParsed<Options>(ParseError);
		}

		static void Main(string[] _args)
		{
			string appConfig = "reporting";
			try
			{
				// The console log shows what the arguments' checks log; InitConsole below sets its level
				Dorrevio.Net.Utility.DorrevioLog.InitConsole(log4net.Core.Level.Warn);
				// Parse the arguments into options first
				ParseArguments(_args);

				// The log configuration is loaded after parsing, so the console level can follow
				// -v and -D.
				Dorrevio.Net.Utility.DorrevioLog.InitLog(Dorrevio.Net.Utility.DorrevioUtil.GetLogConfig(appConfig));
				// Debug takes precedence over Verbose, so -v -D gives the Debug level.
				Dorrevio.Net.Utility.DorrevioLog.InitConsole(
				                                   _mDebug ? log4net.Core.Level.Debug 
				                                   : _mVerbose ? log4net.Core.Level.Info 
				                                   : log4net.Core.Level.Warn);
				// The finally block sets DorrevioUtil._mSingletonRelease before joining this
				// thread, so Main waits for the thread to end.
				singleton = Dorrevio.Net.Utility.DorrevioUtil.ApplicationLock(appConfig);
				singleton.Start();

				// Load App settings 
				Net.Utility.YamlConfManager.LoadYamlConfiguration(_mConfigName ?? Net.Utility.DorrevioUtil.GetAppConfig(appConfig));

				// After loading settings, update the Environment Setting
				GlobalContext.Properties["_Environment"] = Net.Utility.YamlConfManager.GetScalarValue("appSetting","ApplicationEnv");

				// Start of the stream
				CloudReporting cloudReports = new CloudReporting();
				cloudReports.RunCloudReportingService(_mEmailType, _mMode);
			}
			catch (Exception e)
			{
				// This also catches exceptions rethrown by CloudReporting.Authenticate.
				log.Fatal("Some Error Occurred !!", e);
				Environment.Exit(1);
			}
			finally
			{
				// Release the singleton mutex from the application
				Dorrevio.Net.Utility.DorrevioUtil._mSingletonRelease = true;
				// singleton is still null if an exception occurred before the lock thread was
				// created.
				if (singleton != null)
					singleton.Join();
			}
		}
	}
}
