using System;
using System.Web;
using Gizmox.WebGUI.Common.Interfaces;

namespace telvoTia
{
	/// <summary>
	/// This module keeps the logged-on state of the session in line with the
	/// authentication of the request, so the user is logged out when the
	/// authentication is gone.
	/// </summary>
	public class WebGUISecurityModule : IHttpModule
	{
		public WebGUISecurityModule()
		{
		}

		/// <summary>
		/// Registers the event that fires after the session state is acquired
		/// </summary>
		public void Init(HttpApplication httpApplication)
		{
			httpApplication.PostAcquireRequestState += new EventHandler(httpApplication_PostAcquireRequestState);
		}

		public void Dispose()
		{
		}

		/// <summary>
		/// When the session is acquired, its logged-on state is set to whether the user is authenticated.
		/// On log on, the browser type is stored in the session.
		/// </summary>
		private void httpApplication_PostAcquireRequestState(object sender, EventArgs e)
		{
			HttpContext context = ((HttpApplication) sender).Context;

			// Requests without session state, such as static files, have nothing to keep in line
			// and are skipped.
			if(context.Session != null)
			{
				ISession session = context.Session["WebGUI.Session"] as ISession;					
				
				// Only a mismatch is written, so a request whose state already matches leaves the
				// session untouched.
				if(session != null && session.IsLoggedOn != context.User.Identity.IsAuthenticated)
				{
					session.IsLoggedOn = context.User.Identity.IsAuthenticated;
					// The browser type is stored once, on the first logged-on request, and kept on
					// later changes.
					if((session["browser"] == null) && session.IsLoggedOn)
						session["browser"] = context.Request.Browser.Type;
				}
			}
		}
	}
}
