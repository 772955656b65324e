/*
 * Starts the VelsaTix API once per application, sends its log events to the debug output, and
 * turns unhandled request errors into direct responses. HttpExceptions thrown by pages are
 * answered with their own status code and message. Request validation failures go to
 * XTabAjaxEmbed, and the client receives its output with status 200.
 */
using System;
using System.Web;
using System.Web.Routing;
using VelsaTix.Core;
using System.Diagnostics;

namespace BrivaRix
{
    public class Global : HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            VelsaTixApi.Initialize();

            // The handler is attached after Initialize, so log events raised during initialization
            // are not seen here.
            VelsaTixApi.OnLogEvent += new LogEventHandler(VelsaTixApi_OnLogEvent);
        }

        private void VelsaTixApi_OnLogEvent(object sender, LogEventArgs args)
        {
            Debug.WriteLine(args.Message);
            Debug.WriteLineIf(!string.IsNullOrEmpty(args.Details), args.Details);
        }

        protected void Application_Error(object sender, EventArgs e)
        {
            // Mono hands the error over wrapped in an HttpUnhandledException
            var ex = Server.GetLastError().GetBaseException();
            var httpException = ex as HttpException;
            if (httpException != null && !(ex is HttpRequestValidationException))
            {
                // the pages' own refusals (400, 404, 410) reach the client with their code and message
                Server.ClearError();
                Response.Clear();
                Response.StatusCode = httpException.GetHttpCode();
                Response.Write(httpException.Message);
                Response.End();
            }
            if (!(ex is HttpRequestValidationException))
                return;
            
            Server.ClearError();

            var xtab = new Models.XTabAjaxEmbed(Request, Response, Server, User);
            Response.Clear();
            // Set to 200 so the client gets the body that ThrowException produces rather than an
            // error status.
            Response.StatusCode = 200;

            xtab.ThrowException(ex, 10);

            // Change content type if required
            if (xtab.ContentType != string.Empty)
            {
                Response.ContentType = xtab.ContentType;
            }

            Response.Write(xtab.Output);
            Response.End();
        }
    }
}
