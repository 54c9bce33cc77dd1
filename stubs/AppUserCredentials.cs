// Stand-in for the Dorrevio sign-in service's credentials model, which is not rebuilt here.
namespace Dorrevio.Net.Models.Security.Authentication
{
	public class AppUserCredentials
	{
		public string Username { get; set; }
		public string Password { get; set; }
	}
}
