/*
 * Boots the site and, on each request, turns a forms-authentication identity into a principal that
 * carries its roles, so role checks can see them. Web API routes are registered before the MVC
 * default route, which would otherwise also match api/... paths.
 */
using System;
using System.Security.Principal;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Security;

namespace SRPA
{
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(WebApiConfig.Register);
            RouteConfig.RegisterRoutes(RouteTable.Routes);
        }

        // Roles come from the forms ticket's UserData, written by AccountController.SignInUser.
        protected void Application_PostAuthenticateRequest(object sender, EventArgs e)
        {
            if (User?.Identity is FormsIdentity identity)
            {
                Context.User = new GenericPrincipal(identity, identity.Ticket.UserData.Split(','));
            }
        }
    }
}
