using System.IO;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace Dorrevio.Net.Utility
{
	public class DorrevioLog
	{
		private static readonly Hierarchy _mRepository = (Hierarchy)LogManager.GetRepository(typeof (DorrevioLog).Assembly);

		public static void InitLog(string configFile)
		{
			// A missing file is skipped without a message, and nothing is logged until InitConsole
			// adds an appender.
			if (File.Exists(configFile))
				XmlConfigurator.Configure(_mRepository, new FileInfo(configFile));
		}

		// Sends log lines of the level given and above to stderr; called again, it sets the level of the same appender
		public static void InitConsole(Level level)
		{
			ConsoleAppender console = _mRepository.Root.GetAppender("console") as ConsoleAppender;
			if (console == null)
			{
				console = new ConsoleAppender
				{
					Name = "console",
					Target = ConsoleAppender.ConsoleError,
					Layout = new PatternLayout("%-5level %logger - %message%newline")
				};
				console.ActivateOptions();
				_mRepository.Root.AddAppender(console);
				// While Configured is false, log4net treats the repository as disabled and drops
				// every event.
				_mRepository.Configured = true;
			}
			console.Threshold = level;
		}
	}
}
