// Stand-in for the Dorrevio sign-in service, which is not rebuilt here: it checks the user name and password
// against the users table of stubs/users.sql, in the platform database of the config.
using Dorrevio.Net.Core.Security.LoginTicket;
using Dorrevio.Net.Managers.CloudReporting;
using Dorrevio.Net.Models.Security.Authentication;
using Npgsql;

namespace Dorrevio.Net.Managers.Authentication
{
	public class AuthenticationManager
	{
		public LoginTicketData Authenticate(AppUserCredentials credentials)
		{
			using NpgsqlConnection conn = CloudReportingManager.Connect();
			using NpgsqlCommand cmd = new NpgsqlCommand(
				"SELECT EXISTS (SELECT 1 FROM users WHERE username = @name AND password_hash = crypt(@password, password_hash))", conn);
			cmd.Parameters.AddWithValue("name", credentials.Username);
			cmd.Parameters.AddWithValue("password", credentials.Password);
			return new LoginTicketData { IsAuthenticated = (bool)cmd.ExecuteScalar() };
		}
	}
}
