/*
 * Runs once at application start: registers areas, then routes, then adds an extra HTML view
 * engine.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace NorroVik
{
    public partial class MvcApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            AreaRegistration.RegisterAllAreas();
            RegisterRoutes(RouteTable.Routes);
            // Appended after the built-in engines, so they are consulted first.
            ViewEngines.Engines.Add(new MVC.HtmlViewEngine());
        }
    }
}
