/*
 * Logs a message with its code and severity appended in brackets, always at fatal level, whatever
 * severity is passed.
 */
using System;
using log4net;

namespace Dorrevio.Net.Utility
{
	public enum ERROR_CODE
	{
		CLOUD_REPORTING_ERROR
	}

	public enum ERROR_SEVERITY
	{
		FATAL
	}

	public class DorrevioException
	{
		private static readonly ILog log = LogManager.GetLogger(typeof (DorrevioException));

		public static void LogException(string message, ERROR_CODE code, ERROR_SEVERITY severity, Exception e)
		{
			log.Fatal($"{message} [{code}, {severity}]", e);
		}
	}
}
