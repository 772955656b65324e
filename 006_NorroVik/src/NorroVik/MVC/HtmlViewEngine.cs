/*
 * Resolves a view name that ends in ".html" to the physical file that Server.MapPath gives for it,
 * and renders that file's text as is. Any other name yields a not-found result with no searched
 * locations, so MVC goes on to the next registered engine. Partial views use the same lookup.
 */
using System.IO;
using System.Web.Mvc;

namespace NorroVik.MVC
{
    /// <summary>
    /// Renders a plain .html file named by its path as a view (a portfolio theme's index.html).
    /// </summary>
    public class HtmlViewEngine : IViewEngine
    {
        public ViewEngineResult FindView(ControllerContext controllerContext, string viewName, string masterName, bool useCache)
        {
            if (!viewName.EndsWith(".html"))
                return new ViewEngineResult(new string[0]);
            return new ViewEngineResult(new HtmlView(controllerContext.HttpContext.Server.MapPath(viewName)), this);
        }

        public ViewEngineResult FindPartialView(ControllerContext controllerContext, string partialViewName, bool useCache)
        {
            return FindView(controllerContext, partialViewName, null, useCache);
        }

        public void ReleaseView(ControllerContext controllerContext, IView view) { }

        private class HtmlView : IView
        {
            private readonly string path;

            public HtmlView(string path)
            {
                this.path = path;
            }

            public void Render(ViewContext viewContext, TextWriter writer)
            {
                // The file is read again on every render, and no model or view data is applied to
                // it.
                writer.Write(File.ReadAllText(path));
            }
        }
    }
}
