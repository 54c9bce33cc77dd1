/*
 * Reads email subscriptions of one type (Daily or Weekly) from PostgreSQL, grouped by project, and
 * queues emails into email_queue. Each public call opens its own connection through Connect, which
 * takes the connection string from the YAML config, so YamlConfManager.LoadYamlConfiguration must
 * have run first. The enum name is stored as text, so the value that QueueUpEmails writes matches
 * what GetEmailSubscribers filters on.
 */
using System.Collections.Generic;
using Dorrevio.Net.Utility;
using Npgsql;

namespace Dorrevio.Net.Managers.CloudReporting
{
	public class CloudReportingManager
	{
		public enum EmailType
		{
			Daily,
			Weekly
		}

		public Dictionary<string, List<string>> GetDailyEmailSubscribers()
		{
			return GetEmailSubscribers(EmailType.Daily);
		}

		public Dictionary<string, List<string>> GetWeeklyEmailSubscribers()
		{
			return GetEmailSubscribers(EmailType.Weekly);
		}

		// Errors are let through: the caller logs them for the account and goes on with the next
		public void QueueUpEmails(string projectId, List<string> emailAddresses, EmailType type)
		{
			using NpgsqlConnection conn = Connect();
			using NpgsqlCommand cmd = new NpgsqlCommand(
				"INSERT INTO email_queue (project_id, email, email_type) SELECT @project, unnest(@emails), @type", conn);
			cmd.Parameters.AddWithValue("project", projectId);
			// The list is sent as a PostgreSQL text array, and unnest turns it into one inserted
			// row per address; an empty list inserts nothing.
			cmd.Parameters.AddWithValue("emails", emailAddresses);
			cmd.Parameters.AddWithValue("type", type.ToString());
			cmd.ExecuteNonQuery();
		}

		Dictionary<string, List<string>> GetEmailSubscribers(EmailType type)
		{
			var subscribers = new Dictionary<string, List<string>>();
			using NpgsqlConnection conn = Connect();
			using NpgsqlCommand cmd = new NpgsqlCommand(
				"SELECT project_id, email FROM cloud_report_subscriptions WHERE email_type = @type ORDER BY project_id, email", conn);
			cmd.Parameters.AddWithValue("type", type.ToString());
			using NpgsqlDataReader reader = cmd.ExecuteReader();
			while (reader.Read())
			{
				string projectId = reader.GetString(0);
				// The first row of a project creates its list and later rows append to it, so a
				// project with no subscriptions of this type gets no key.
				if (!subscribers.ContainsKey(projectId))
				{
					subscribers[projectId] = new List<string>();
				}
				subscribers[projectId].Add(reader.GetString(1));
			}
			return subscribers;
		}

		internal static NpgsqlConnection Connect()
		{
			// The caller owns the opened connection and must dispose it, as the using statements
			// here do.
			NpgsqlConnection conn = new NpgsqlConnection(YamlConfManager.GetScalarValue("database", "ConnectionString"));
			conn.Open();
			return conn;
		}
	}
}
