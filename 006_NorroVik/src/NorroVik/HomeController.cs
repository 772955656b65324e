/*
 * Home page action that renders one fixed view by its app-relative path.
 */
using System.Web.Mvc;

namespace NorroVik
{
public class HomeController : Controller
{
    public ActionResult Index() 
    {
        return View("~/app/views/home/index.aspx");
    }
}
}
