/*
 * Declares the ASP.NET application and session event handlers; every handler body is empty, so no
 * startup, shutdown, error or session logic runs here.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;

namespace MutabakatCevap
	{
	public class Global : System.Web.HttpApplication
		{
		protected void Application_Start(Object sender, EventArgs e)
			{
			}

		protected void Application_End(Object sender, EventArgs e)
			{
			}

		protected void Application_Error(Object sender, EventArgs e)
			{
			}

		protected void Session_Start(Object sender, EventArgs e)
			{
			}

		protected void Session_End(Object sender, EventArgs e)
			{
			}
		}
	}
