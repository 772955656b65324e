/*
 * Streams a stored resource looked up by the guid request value, after checking that it exists and
 * is not deleted. Text resources are written as their content string, and other types are copied
 * from their stream with the resource's MIME type. Failures raise HttpExceptions with 400, 404 or
 * 410, which Global.Application_Error sends to the client.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using VelsaTix.Core;
using VelsaTix.Assets;

namespace BrivaRix
{
    public partial class Resources : System.Web.UI.Page
    {
        private const int BadRequest = 400;
        private const int FileNotFound = 404;
        private const int Gone = 410;

        protected void Page_Load(object sender, EventArgs e)
        {
            if(string.IsNullOrEmpty(Request["guid"]))
            {
                throw new HttpException(BadRequest, "The `guid` parameter is missing");
            }
            var guid = Request["guid"];

            var context = ContextFactory.CreateNewContext("BrivaRix.Resources", null);
            var resource = ResourceFactory.GetResource(context, guid);

            // An Id of 0 is treated the same as no record and gives 404.
            if(resource == null || resource.Id == 0)
            {
                throw new HttpException(FileNotFound, "Could not find the resource asssociated with the`" + guid + "` guid");
            }
            if(resource.IsDeleted)
            {
                throw new HttpException(Gone, "This resource has been deleted");
            }

            // Textual content of the resource
            if (resource.Type == eResourceType.Text)
            {
                // No content type is set for text, so the response keeps the default text/html.
                Response.Clear();
                Response.Write(resource.Content);
                Response.End();
            }
            else // A binary resource (an image for instance)
            {
                var stream = resource.GetStream();
                if (stream == null)
                {
                    throw new HttpException(FileNotFound, "Could not obtain the stream of the resource");
                }

                Response.Clear();
                Response.ContentType = resource.GetMimeType();
                // The whole stream is copied into the output before End sends it.
                stream.CopyTo(Response.OutputStream);
                Response.End();
            }
        }
    }
}
