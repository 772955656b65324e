/*
 * Resolves a portfolio share link from the linkId request value and serves the HTML file of the
 * layout it points to. Each failed check throws an HttpException, which Application_Error in
 * Global turns into a response with that code and message. A missing parameter, unknown link or
 * unusable layout gives 400, a deleted portfolio or expired link gives 410, and a missing layout
 * file gives 404.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using VelsaTix.Core;
using System.Reflection;
using System.IO;

namespace BrivaRix.Portfolio
{
    public partial class Index : System.Web.UI.Page
    {
        private const int BadRequest = 400;
        private const int FileNotFound = 404;
        private const int Gone = 410;

        private static readonly AssemblyName CurrentAssembly = typeof(Index).Assembly.GetName();
        protected readonly string AppVersion = CurrentAssembly.Version.ToString();
        protected readonly string CacheKey = CurrentAssembly.Version.ToString().Replace(".", "");

        protected void Page_Load(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(Request["linkId"]))
            {
                throw new HttpException(400, "The `linkId` parameter is missing");
            }
            var linkId = Request["linkId"];
            var context = ContextFactory.CreateNewContext("BrivaRix.Portfolio", null);
            var portfolioLink = VelsaTix.Survey.UserData.PortfolioFactory.GetPortfolioLink(context, linkId);

            if (portfolioLink == null)
            {
                throw new HttpException(400, "Could not found the portfolioLink associated with the `linkId` parameter");
            }

            var portfolio = VelsaTix.Survey.UserData.PortfolioFactory.GetPortfolio(context, portfolioLink.PortfolioId);
            // The Id comparison rejects a record returned for a different portfolio than the one
            // the link names.
            if (portfolio == null ||
                portfolio.Id != portfolioLink.PortfolioId ||
                portfolio.IsDeleted)
            {
                throw new HttpException(Gone, "Could not found the portfolio associated with this link, it probably has been deleted.");
            }

            // ExpireAt is an OLE Automation date (days as a double, time of day in the fraction);
            // zero or less means the link never expires.
            if (portfolioLink.ExpireAt > 0 &&
                DateTime.Now.ToOADate() > portfolioLink.ExpireAt)
            {
                var dt = DateTime.FromOADate(portfolioLink.ExpireAt);
                throw new HttpException(Gone, "The link was expired since " + dt.ToString("yyyy-MM-dd"));
            }

            var layout = VelsaTix.Survey.UserData.PortfolioFactory.GetLayout(context, portfolioLink.LayoutId);
            if (layout == null ||
                layout.Id == 0 ||
                layout.IsDeleted)
            {
                throw new HttpException(BadRequest, "Could not found the layout associated with the portfolioLink");
            }

            WriteFromFile(string.Format("Layouts/{0}", layout.PagePath));
        }

        private void WriteFromFile(string url)
        {
            // A relative path is mapped against this page's folder, so layouts are read from
            // Portfolio/Layouts.
            var filename = Server.MapPath(url);
            if (!File.Exists(filename))
            {
                throw new HttpException(FileNotFound, "Could not found the layout `" + url + "`");
            }
            var reader = new StreamReader(filename);

            var content = reader.ReadToEnd();
            reader.Close();

            content = content.Replace("[cacheKey]", CacheKey);

            Response.Write(content);
            Response.End();
        }

    }
}
