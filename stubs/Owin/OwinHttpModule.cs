// Stand-in host for the OWIN pipeline on System.Web (see Owin.cs): runs the application's Startup once,
// reads the sign-in cookie into the request's user, answers a challenge with a redirect to its own local
// sign-in page (which signs in a fixed local user: the real sign-in service is not rebuilt) and clears the
// cookie on sign-out. Registered as an HTTP module in Web.config.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Configuration;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Cookies;
using Owin;

namespace Microsoft.Owin.Host.SystemWeb
{
    public class OwinHttpModule : IHttpModule, IAppBuilder
    {
        public const string SignInPath = "/signin-standin";
        public const string StandInUser = "standin-user";
        private static readonly object Lock = new object();
        private static OwinHttpModule started;

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        internal static CookieAuthenticationOptions CookieOptions
        {
            get
            {
                object options = null;
                if (started != null) started.Properties.TryGetValue(typeof(CookieAuthenticationOptions).FullName, out options);
                return options as CookieAuthenticationOptions;
            }
        }

        public void Init(HttpApplication application)
        {
            application.BeginRequest += (s, e) => Start();
            application.AuthenticateRequest += (s, e) => Authenticate(((HttpApplication)s).Context);
        }

        public void Dispose() { }

        /// <summary>Runs the Startup class (appSetting owin:AppStartup, else &lt;assembly&gt;.Startup) once, during a request.</summary>
        private void Start()
        {
            lock (Lock)
            {
                if (started != null) return;
                var name = WebConfigurationManager.AppSettings["owin:AppStartup"];
                var type = AppDomain.CurrentDomain.GetAssemblies()
                    .Select(a => name != null ? a.GetType(name) : a.GetType(a.GetName().Name + ".Startup"))
                    .FirstOrDefault(t => t != null);
                if (type != null)
                    type.GetMethod("Configuration").Invoke(Activator.CreateInstance(type), new object[] { this });
                started = this;
            }
        }

        private static void Authenticate(HttpContext context)
        {
            var options = CookieOptions;
            if (options == null) return;

            // Unlike the OpenID Connect middleware, which sends a challenge on to the authority's
            // authorize endpoint, this stub answers a local path by signing in the fixed user
            // without asking any sign-in service.
            if (context.Request.Path.EndsWith(SignInPath, StringComparison.OrdinalIgnoreCase))
            {
                // The cookie holds only the user name in base64, while the real cookie middleware
                // stores a protected ticket.
                var value = Convert.ToBase64String(Encoding.UTF8.GetBytes(StandInUser));
                context.Response.Cookies.Add(new HttpCookie(options.CookieName, value) { HttpOnly = true });
                context.Response.Redirect(context.Request.QueryString["ReturnUrl"] ?? "~/", false);
                context.ApplicationInstance.CompleteRequest();
                return;
            }

            var cookie = context.Request.Cookies[options.CookieName];
            if (cookie == null || string.IsNullOrEmpty(cookie.Value)) return;
            var identity = new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, Encoding.UTF8.GetString(Convert.FromBase64String(cookie.Value))) },
                CookieAuthenticationDefaults.AuthenticationType);
            context.User = Thread.CurrentPrincipal = new ClaimsPrincipal(identity);
        }
    }

    internal class OwinContext : IOwinContext, IAuthenticationManager
    {
        private readonly HttpContext context;

        public OwinContext(HttpContext context)
        {
            this.context = context;
        }

        public IAuthenticationManager Authentication
        {
            get { return this; }
        }

        /// <summary>
        /// The authentication types are ignored and only the cookie is expired; the real OpenID
        /// Connect middleware can also redirect to the provider's sign-out endpoint.
        /// </summary>
        public void SignOut(params string[] authenticationTypes)
        {
            var options = OwinHttpModule.CookieOptions;
            if (options != null)
                context.Response.Cookies.Add(new HttpCookie(options.CookieName, "") { Expires = DateTime.Now.AddDays(-1) });
        }

        public void Challenge(AuthenticationProperties properties, params string[] authenticationTypes)
        {
            var returnUrl = properties.RedirectUri ?? context.Request.RawUrl;
            context.Response.Redirect("~" + OwinHttpModule.SignInPath + "?ReturnUrl=" + HttpUtility.UrlEncode(returnUrl), false);
        }
    }
}

namespace System.Web
{
    public static class HttpContextExtensions
    {
        public static IOwinContext GetOwinContext(this HttpContext context)
        {
            return new Microsoft.Owin.Host.SystemWeb.OwinContext(context);
        }
    }
}
