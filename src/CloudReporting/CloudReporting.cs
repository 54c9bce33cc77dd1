/*
 * Sends the daily or weekly cloud-account report emails. It logs in a reporting user taken from
 * the settings, then fetches a map from project id to subscriber addresses for the chosen report
 * type. Unless in dry-run mode, it queues one batch of emails per project through the same
 * CloudReportingManager instance. A failure for one project is logged and the loop moves on to the
 * next project, while failures outside the loop are logged as fatal and end the run.
 */
using System;
using System.Collections.Generic;
using log4net;
using Dorrevio.Net.Managers.Authentication;
using Dorrevio.Net.Managers.CloudReporting;
using Dorrevio.Net.Models.Security.Authentication;
using Dorrevio.Net.Settings;
using Dorrevio.Net.Utility;

namespace Dorrevio.Service.CloudReporting
{
	public class CloudReporting
	{
		private static readonly ILog log = LogManager.GetLogger(typeof (CloudReporting));
		/// <summary>
		/// This one manager instance both supplies the subscriber map and queues the emails for
		/// every project.
		/// </summary>
		private CloudReportingManager cloudReportingManager = new CloudReportingManager();

		public void RunCloudReportingService(CloudReportingManager.EmailType emailtype = CloudReportingManager.EmailType.Daily, RunMode mode = RunMode.Interactive)
		{
			using (ScopeLog scopeLog = new ScopeLog())
			{
				// Authenticate is called before the try below, so an exception it rethrows reaches
				// the caller instead of being logged here a second time.
				Authenticate();

				log.Debug($"Executing in mode: {mode}");
				
				try
				{
					log.Info($"Starting {emailtype} emails reports.");
					Dictionary<string, List<string>> emailList = GetEmailList(emailtype);
					// A null or empty map ends the run before any prompt, so an interactive user
					// is never asked to confirm zero accounts.
					if (emailList == null || emailList.Count == 0) {
						log.Info("No Emails to process - Exiting !!");
						return;
					}
					log.Info($"Emails to be sent - {emailList.Count}");
					
					CheckPrompt(mode, emailList.Count);

					int n = 0;
					foreach (string projectId in emailList.Keys)
					{
						try
						{
							n++;
							// The counter gives progress such as "(2/3)" for the second of three
							// projects.
							string prefix = $"({n}/{emailList.Count})";
							string msg = $"Sending {emailtype} email for cloud account {projectId} ";
							// A dry run logs each project with "(not)" and skips queuing, so
							// nothing is sent.
							if (mode == RunMode.DryRun) {
								log.Info(prefix + " (not) " + msg + " (dry run)");
								continue;
							}
							log.Info(prefix + " " + msg);
							QueueUpEmails(projectId, emailList[projectId], emailtype);
						} catch (Exception e) {
							log.Error($"There was an error queuing/sending a {emailtype} email for project_id: {projectId}",e);
						}
					}
					if (mode == RunMode.DryRun)
					{
						log.Info($"{emailtype} emails reports (not) finished (dry run)");
					}
					else
					{
						log.Info($"{emailtype} emails reports finished.");
					}
				}
				catch (Exception e)
				{
					DorrevioException.LogException("Cloud Reporting Service", ERROR_CODE.CLOUD_REPORTING_ERROR, ERROR_SEVERITY.FATAL, e);
				}
			}
		}

		/// <summary>
		/// A failed login stops the process with exit code 1, and any exception is logged and then
		/// rethrown.
		/// </summary>
		void Authenticate()
		{
			try
			{
				log.Debug("Authenticating ...");
				AppUserCredentials appUserCreds = new AppUserCredentials
				{
					Username = AppSetting.Settings[WEBSITE_SETTING.CLOUD_REPORTING_USERNAME.ToString()],
					Password = AppSetting.Settings[WEBSITE_SETTING.CLOUD_REPORTING_PASSWORD.ToString()]
				};
				AuthenticationManager authenticationManager = new AuthenticationManager();
				Dorrevio.Net.Core.Security.LoginTicket.LoginTicketData loginTicketData = authenticationManager.Authenticate(appUserCreds);

				if (loginTicketData != null && loginTicketData.IsAuthenticated)
				{
					log.Debug("Cloud Reporting user successfully authenticated.");
				}
				else
				{
					log.Fatal("Unable to authenticate Cloud Reporting user.");
					Environment.Exit(1);
				}
			}
			catch (Exception e)
			{
				DorrevioException.LogException("Cloud Reporting Service | Authentication Error", ERROR_CODE.CLOUD_REPORTING_ERROR, ERROR_SEVERITY.FATAL, e);
				throw;
			}
		}

		/// <summary>
		/// Only Interactive mode asks for confirmation; DryRun and NonInteractive return at once.
		/// Declining exits the process with code 1.
		/// </summary>
		private void CheckPrompt(RunMode mode, int count)
		{
			if (mode == RunMode.Interactive)
			{
				const string msg = 
					"Found {0} "+
					"account(s) for email notifications. Queue emails?";
				if (DorrevioUtil.confirm(String.Format(msg, count)))
				{
					log.Debug("Continuing per user confirmation");
					return;
				}

				string errmsg = "User didn't confirm; aborting";
				log.Info(errmsg);
				Console.Error.WriteLine(errmsg);
				Environment.Exit(1);
			}
		}

		/// <summary>
		/// Email types other than Daily and Weekly return an empty map, which makes the caller stop
		/// without sending anything.
		/// </summary>
		Dictionary<string, List<string>> GetEmailList(CloudReportingManager.EmailType emailtype)
		{
			var retVal = new Dictionary<string, List<string>>();
			if (emailtype == CloudReportingManager.EmailType.Daily)
			{
				retVal = cloudReportingManager.GetDailyEmailSubscribers();
			}
			else if (emailtype == CloudReportingManager.EmailType.Weekly)
			{
				retVal = cloudReportingManager.GetWeeklyEmailSubscribers();
			}
			return retVal;
		}

		void QueueUpEmails(string projectId, List<string> emailAddresses, CloudReportingManager.EmailType type)
		{
			cloudReportingManager.QueueUpEmails(projectId, emailAddresses, type);
		}
	}
}
