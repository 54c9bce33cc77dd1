/*
 * Wrapped in a using statement, it logs debug lines on entering and leaving a block; the name
 * defaults to the calling member.
 */
using System;
using System.Runtime.CompilerServices;
using log4net;

namespace Dorrevio.Net.Utility
{
	public class ScopeLog : IDisposable
	{
		private static readonly ILog log = LogManager.GetLogger(typeof (ScopeLog));
		private readonly string scope;

		public ScopeLog([CallerMemberName] string scope = "")
		{
			this.scope = scope;
			log.Debug($"Entering {scope}");
		}

		public void Dispose()
		{
			log.Debug($"Leaving {scope}");
		}
	}
}
