/*
 * Names the three modes a run can take.
 */
namespace Dorrevio.Net.Utility
{
	public enum RunMode
	{
		Interactive,
		DryRun,
		NonInteractive
	}
}
