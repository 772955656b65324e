/*
 * Serves an embed request by handing the current request, response, server utility and user to an
 * XTabAjaxEmbed, running it, then writing its output. Before the body is sent, the object's
 * ContentType and RemoveableCookies decide which response settings the page adjusts.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace BrivaRix
{
    public partial class AjaxEmbedHandler : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            var xtab = new Models.XTabAjaxEmbed(Request, Response, Server, Page.User);
            // Clears anything already buffered before Execute runs.
            Response.Clear();
            xtab.Execute();

            // Change content type if required
            if (xtab.ContentType != string.Empty)
            {
                Response.ContentType = xtab.ContentType;
            }

            // Remove cookies if required
            if (xtab.RemoveableCookies.Count > 0)
            {
                foreach (var cookieName in xtab.RemoveableCookies)
                {
                    var cookie = Response.Cookies[cookieName];
                    if (Response.Cookies[cookieName] != null)
                    {
                        // A past expiry date makes the browser discard the cookie.
                        cookie.Expires = DateTime.Now.AddDays(-1);
                    }
                }
            }

            Response.Write(xtab.Output);
            Response.End();
        }
    }
}
