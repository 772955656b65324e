using System.Web.Mvc;
using System.Web.Routing;

namespace NorroVik
{
    public partial class MvcApplication
    {
        /// <summary>
        /// The routes of the two controllers: a portfolio theme with its files, and the home page.
        /// </summary>
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            routes.MapRoute("Portfolio", "portfolio/{theme}/{*other}", new { controller = "Portfolio", action = "Index", other = UrlParameter.Optional });
            routes.MapRoute("Default", "", new { controller = "Home", action = "Index" });
        }
    }
}
