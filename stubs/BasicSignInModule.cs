// Stand-in for the larger program's log-on page, which is not part of this code:
// signs a request in as the user of its HTTP Basic credentials when Membership accepts them.
using System;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Web.Security;

namespace netForum.Stubs
{
	public class BasicSignInModule : IHttpModule
	{
		public void Init(HttpApplication application)
		{
			application.AuthenticateRequest += (sender, e) =>
			{
				string header = application.Request.Headers["Authorization"];
				if (header == null || !header.StartsWith("Basic "))
					return;
				string[] credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(new[] { ':' }, 2);
				if (credentials.Length == 2 && Membership.ValidateUser(credentials[0], credentials[1]))
					application.Context.User = new GenericPrincipal(new GenericIdentity(credentials[0], "Basic"), new string[0]);
			};
		}

		public void Dispose()
		{
		}
	}
}
