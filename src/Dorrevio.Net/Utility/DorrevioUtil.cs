/*
 * Helpers for a command-line program: exiting after argument parse errors, building per-user
 * config paths, holding a single-instance lock file and asking a yes/no question. The lock is
 * released only after _mSingletonRelease is set to true and the thread that ApplicationLock
 * returns has been started, and the caller must do both.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CommandLine;
using log4net;

namespace Dorrevio.Net.Utility
{
	public class DorrevioUtil
	{
		private static readonly ILog log = LogManager.GetLogger(typeof (DorrevioUtil));

		public static volatile bool _mSingletonRelease = false;

		// CommandLine has printed the help or the errors already
		public static void ParseError(IEnumerable<Error> errs)
		{
			// A help or version request exits with 0; any other parse error exits with 1.
			Environment.Exit(errs.IsHelp() || errs.IsVersion() ? 0 : 1);
		}

		public static string GetAppConfig(string name)
		{
			// For example, the name reporting gives ~/.config/cbu/reporting.yaml.
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "cbu", name + ".yaml");
		}

		public static string GetLogConfig(string name)
		{
			// Only the .yaml extension is replaced, so reporting.yaml becomes
			// reporting.log4net.xml in the same folder.
			return Path.ChangeExtension(GetAppConfig(name), ".log4net.xml");
		}

		// The file lock ends with the process that holds it, so a run that was killed blocks no later one
		public static Thread ApplicationLock(string name)
		{
			string lockFile = Path.Combine(Path.GetTempPath(), name + ".lock");
			FileStream held = null;
			try
			{
				// With FileShare.None, another process opening the same file fails with
				// IOException.
				held = new FileStream(lockFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
			}
			catch (IOException)
			{
				log.Fatal($"{name} is already running ({lockFile} is locked); exiting");
				Environment.Exit(1);
			}
			return new Thread(() =>
			{
				while (!_mSingletonRelease)
				{
					Thread.Sleep(100);
				}
				held.Dispose();
			});
		}

		public static bool confirm(string question)
		{
			Console.Write(question + " [y/N] ");
			string answer = Console.ReadLine()?.Trim().ToLower();
			// Anything else, including an empty line or closed input, counts as no.
			return answer == "y" || answer == "yes";
		}
	}
}
