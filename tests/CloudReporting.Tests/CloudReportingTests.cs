/*
 * End-to-end tests that start the built CloudReporting.dll under dotnet, with HOME set to a fresh
 * temp directory, so that the program reads the reporting.yaml written there. Each test checks the
 * exit code, the combined output and the rows in email_queue. The constructor resets the queue and
 * the subscriptions to a fixed set: A has two daily addresses, B has one address that is both
 * daily and weekly, and C has one weekly address. It also adds the reporting-test user with
 * password secret if that user is absent.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Npgsql;
using Xunit;

namespace Dorrevio.Service.CloudReporting.Tests
{
	// Runs the built program as a process against the database of db/setup.sh; the tests of one class run one at a time
	public class CloudReportingTests
	{
		private const string Database = "Host=localhost;Username=reporting;Password=reporting;Database=reporting";
		/// <summary>
		/// Each test has its own home, which also serves as the working directory, so relative
		/// paths such as missing.yaml resolve inside it.
		/// </summary>
		private readonly string home = Directory.CreateTempSubdirectory().FullName;

		public CloudReportingTests()
		{
			Sql("DELETE FROM email_queue; DELETE FROM cloud_report_subscriptions;" +
				"INSERT INTO cloud_report_subscriptions VALUES ('A', 'a1@example.org', 'Daily'), ('A', 'a2@example.org', 'Daily')," +
				" ('B', 'b@example.org', 'Daily'), ('B', 'b@example.org', 'Weekly'), ('C', 'c@example.org', 'Weekly');" +
				"INSERT INTO users VALUES ('reporting-test', crypt('secret', gen_salt('bf'))) ON CONFLICT DO NOTHING");
			WriteConfig("secret");
		}

		[Fact]
		public void ArgumentChecksEndTheRun()
		{
			Assert.Contains("Invalid report argument: 'monthly'", Run(1, "monthly"));
			Assert.Contains("Conflicting options", Run(1, "daily -n -f"));
			Assert.Contains("No such file exists missing.yaml", Run(1, "daily -c missing.yaml"));
			// With no arguments parsing fails with exit code 1, and --help exits with 0; both
			// print usage that names the Report positional.
			Assert.Contains("Report (pos. 0)", Run(1, ""));
			Assert.Contains("Report (pos. 0)", Run(0, "--help"));
		}

		[Fact]
		public void DailyAndWeeklyQueueTheirOwnSubscribers()
		{
			// Only A and B have daily subscribers, so B is item 2 of 2.
			Assert.Contains("(2/2) Sending Daily email for cloud account B", Run(0, "daily -f -v"));
			Assert.Equal("A a1@example.org Daily, A a2@example.org Daily, B b@example.org Daily", Queued());
			Run(0, "weekly -f");
			// EndsWith, because the daily rows from the first run stay queued ahead of the weekly
			// ones.
			Assert.EndsWith("B b@example.org Weekly, C c@example.org Weekly", Queued());
		}

		[Fact]
		public void DryRunQueuesNothing()
		{
			Assert.Contains("(1/2) (not) Sending Daily email for cloud account A  (dry run)", Run(0, "daily -n -v"));
			Assert.Equal("", Queued());
		}

		[Fact]
		public void WrongPasswordEndsTheRun()
		{
			// Overwrites the config from the constructor, so the password no longer matches the
			// stored hash.
			WriteConfig("wrong");
			Assert.Contains("Unable to authenticate Cloud Reporting user.", Run(1, "daily -f"));
			Assert.Equal("", Queued());
		}

		[Fact]
		public void SecondRunIsRefusedWhileTheFirstWaitsAtThePrompt()
		{
			Process first = Start("daily");
			string prompt = "";
			// Reads one char at a time, because the prompt has no newline and a line read would
			// block.
			while (!prompt.EndsWith("Queue emails? [y/N] "))
			{
				prompt += (char)first.StandardOutput.Read();
			}
			// The lock file lies in the system temp directory, not under HOME, so the second run
			// sees the first run's lock.
			Assert.Contains("already running", Run(1, "daily -n"));
			first.StandardInput.WriteLine("n");
			Assert.Contains("User didn't confirm; aborting", Expect(1, first));
			Assert.Equal("", Queued());
		}

		private void WriteConfig(string password)
		{
			Directory.CreateDirectory(Path.Combine(home, ".config", "cbu"));
			File.WriteAllText(Path.Combine(home, ".config", "cbu", "reporting.yaml"),
				$"appSetting:\n  ApplicationEnv: test\n  CLOUD_REPORTING_USERNAME: reporting-test\n" +
				$"  CLOUD_REPORTING_PASSWORD: {password}\ndatabase:\n  ConnectionString: {Database}\n");
		}

		private Process Start(string args)
		{
			ProcessStartInfo start = new ProcessStartInfo("dotnet", $"{Path.Combine(AppContext.BaseDirectory, "CloudReporting.dll")} {args}")
			{
				WorkingDirectory = home,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			};
			start.Environment["HOME"] = home;
			return Process.Start(start);
		}

		private string Run(int code, string args)
		{
			Process process = Start(args);
			// Closing stdin makes any prompt read end of input, which the confirm helper treats as
			// no.
			process.StandardInput.Close();
			return Expect(code, process);
		}

		private static string Expect(int code, Process process)
		{
			// Stdout comes before stderr in the returned text, so an expected message may be in
			// either stream.
			string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
			process.WaitForExit();
			Assert.True(process.ExitCode == code, $"exit code {process.ExitCode}, not {code}:\n{output}");
			return output;
		}

		private static string Queued()
		{
			return string.Join(", ", Sql("SELECT project_id, email, email_type FROM email_queue ORDER BY id"));
		}

		private static string[] Sql(string sql)
		{
			using NpgsqlConnection conn = new NpgsqlConnection(Database);
			conn.Open();
			using NpgsqlDataReader reader = new NpgsqlCommand(sql, conn).ExecuteReader();
			return reader.Cast<System.Data.Common.DbDataRecord>()
				.Select(row => string.Join(" ", Enumerable.Range(0, row.FieldCount).Select(row.GetValue))).ToArray();
		}
	}
}
