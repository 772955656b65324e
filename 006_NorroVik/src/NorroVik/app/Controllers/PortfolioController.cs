/*
 * Serves a portfolio theme's index.html when it exists inside the portfolio views folder;
 * otherwise redirects to the request path under app/views, keeping the query string.
 */
using System;
using System.IO;
using System.Web.Mvc;

namespace NorroVik.app.Controllers
{
public class PortfolioController : Controller 
{
    public ActionResult Index(string theme, string other) 
    {
        string view;
    
        if(string.IsNullOrEmpty(other))
        {
          view = "~/app/views/portfolio/" + theme + "/index.html";
          // The trailing separator stops a sibling folder with the same name prefix from passing
          // the prefix check.
          string basePath = Path.GetFullPath(Server.MapPath("~/app/views/portfolio/"))
            .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
          string filePath = Path.GetFullPath(Server.MapPath(view));
          if (filePath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) && System.IO.File.Exists(filePath))
            return View(view);
        }

        string queryString = Request.QueryString.ToString();
        if (queryString.Length > 0)
          queryString = "?" + queryString;
        
        Response.Redirect(Request.AppRelativeCurrentExecutionFilePath.Replace("~", "~/app/views") + queryString);
        // End aborts the request, so the null return below is normally not reached.
        Response.End();
        
        return null;
    }
}
}
