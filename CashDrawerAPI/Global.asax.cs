/*
 * Starts Web API with one route, api/{controller}/{action}, which picks the action by its name in
 * the URL.
 */
using System.Web;
using System.Web.Http;

namespace CashDrawerAPI
{
    public class WebApiApplication : HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(config =>
            {
                config.Routes.MapHttpRoute("CashDrawerApi", "api/{controller}/{action}");
                // With the XML formatter removed, responses are written as JSON.
                config.Formatters.Remove(config.Formatters.XmlFormatter);
            });
        }
    }
}
