/*
 * Defines the command-line arguments for the CommandLine parser, which Program checks after
 * parsing. The report name is a required positional value. The dry-run, force and interactive
 * flags are mutually exclusive, and verbose and debug set the console log level.
 */
using CommandLine;

namespace Dorrevio.Service.CloudReporting
{
  class Options
  {
    /// <summary>
    /// Program accepts "daily" or "weekly" in any letter case and exits on any other value.
    /// </summary>
    [Value(0, MetaName="Report", Required=true,
        HelpText="Report to send, Specify 'weekly' or 'daily'")]
    public string Report { get; set; }

    /// <summary>
    /// If a path is given, it must exist or Program exits; if omitted, Program uses the path from
    /// GetAppConfig.
    /// </summary>
    [Option('c', "conf", Required=false, 
        HelpText="Configuration file path (default ~/.config/cbu/reporting.yaml).")]
    public string ConfigName { get; set; }

    [Option('i', "interactive", Default=false, Required=false,
        HelpText="Prompt before running. This is the default.")]
    public bool Interactive { get; set; }

    [Option('n', "dryrun", Default=false, Required=false,
        HelpText="Show the events that would be queued, but do not queue them.")]
    public bool DryRun { get; set; }

    [Option('f', "force", Default=false, Required=false,
        HelpText="Don't prompt for confirmation")]
    public bool Force { get; set; }

    [Option('v', "verbose", Default=false, Required=false, 
        HelpText="Verbose output  (print log messages >= INFO to stderr).")]
    public bool Verbose { get; set; }

    [Option('D', "debug", Default=false, Required=false, 
        HelpText="Debug output (print log messages >= DEBUG to stderr).")]
    public bool Debug { get; set; }
  }
}
