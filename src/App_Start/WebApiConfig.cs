/*
 * Configures Web API to answer only in JSON, with reference loops between entities skipped.
 * Attribute routes are mapped first, then the api/{controller}/{id} route and two routes fixed to
 * one controller each.
 */
using System.Web.Http;
using Newtonsoft.Json;

namespace SRPA
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // With the XML formatter gone, a request that asks for XML still gets JSON, and the
            // doctor read test relies on that.
            config.Formatters.Remove(config.Formatters.XmlFormatter);
            config.Formatters.JsonFormatter.SerializerSettings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
            config.MapHttpAttributeRoutes();

            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
            config.Routes.MapHttpRoute("DoctorApi", "api/doctorapi/{id}");
            config.Routes.MapHttpRoute("AddResearch", "api/research/{id}");
        }
    }
}
