/*
 * Configures Web API: the XML formatter loses its media types globally and is removed from this
 * config, so responses fall back to the remaining formatters. Attribute routes are mapped first,
 * then the convention route seldara/{controller}/{id}, for example seldara/items/7, with id
 * optional.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Http;
using System.Net.Http.Headers;

namespace Seldara.Web.Api
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            GlobalConfiguration.Configuration.Formatters.XmlFormatter.SupportedMediaTypes.Clear();
            config.Formatters.Remove(config.Formatters.XmlFormatter);
            
            // Web API configuration and services
            config.MapHttpAttributeRoutes();

            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "seldara/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
        }
    }
}
