// Stand-in for the Dorrevio sign-in service's login ticket, which is not rebuilt here.
namespace Dorrevio.Net.Core.Security.LoginTicket
{
	public class LoginTicketData
	{
		public bool IsAuthenticated { get; set; }
	}
}
