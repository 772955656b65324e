// Stand-in for the OWIN packages (Owin, Microsoft.Owin, its Cookies and OpenID Connect middleware),
// which are not served here. Sign-in is an outside service and is not rebuilt: this plain stand-in
// keeps the options that NorroVik's Startup registers, and OwinHttpModule (below) runs Startup on
// System.Web, sends a challenge to a local sign-in page of its own, and keeps the signed-in name in a cookie.
using System.Collections.Generic;
using Microsoft.Owin.Security.Cookies;
using Microsoft.Owin.Security.OpenIdConnect;

namespace Owin
{
    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }
    }

    public static class AppBuilderSecurityExtensions
    {
        public static void SetDefaultSignInAsAuthenticationType(this IAppBuilder app, string authenticationType)
        {
            app.Properties["security.SignInAsAuthenticationType"] = authenticationType;
        }
    }

    public static class CookieAuthenticationExtensions
    {
        public static IAppBuilder UseCookieAuthentication(this IAppBuilder app, CookieAuthenticationOptions options)
        {
            app.Properties[typeof(CookieAuthenticationOptions).FullName] = options;
            return app;
        }
    }

    public static class OpenIdConnectAuthenticationExtensions
    {
        public static IAppBuilder UseOpenIdConnectAuthentication(this IAppBuilder app, OpenIdConnectAuthenticationOptions options)
        {
            app.Properties[typeof(OpenIdConnectAuthenticationOptions).FullName] = options;
            return app;
        }
    }
}

namespace Microsoft.Owin
{
    public interface IOwinContext
    {
        Security.IAuthenticationManager Authentication { get; }
    }
}

namespace Microsoft.Owin.Security
{
    public class AuthenticationProperties
    {
        public string RedirectUri { get; set; }
    }

    public interface IAuthenticationManager
    {
        void SignOut(params string[] authenticationTypes);
        void Challenge(AuthenticationProperties properties, params string[] authenticationTypes);
    }
}

namespace Microsoft.Owin.Security.Cookies
{
    public static class CookieAuthenticationDefaults
    {
        public const string AuthenticationType = "Cookies";
    }

    public class CookieAuthenticationOptions
    {
        public string CookieName { get; set; } = ".AspNet.Cookies";
    }
}

namespace Microsoft.Owin.Security.OpenIdConnect
{
    public class OpenIdConnectAuthenticationOptions
    {
        public string ClientId { get; set; }
        public string Authority { get; set; }
        public string RedirectUri { get; set; }
    }
}
