/*
 * Runs on each page load: when Azure AD is configured it handles sign-out, sends unauthenticated
 * users to the OpenIdConnect challenge, and for signed-in users appends an encrypted cookie
 * holding a random guid, an expiry one minute ahead and the user name; without Azure AD a signout
 * request only redirects to the site root.
 */
using ElvoZa.Security;
using Microsoft.Owin.Security;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Claims;
using System.Web;

namespace NorroVik
{
    public class Index : System.Web.UI.Page
    {
        // Defines the product version, and cache key
        private static readonly AssemblyName CurrentAssembly = typeof(Index).Assembly.GetName();
        protected readonly string AppVersion = CurrentAssembly.Version.ToString();
        protected readonly string CacheKey = CurrentAssembly.Version.ToString().Replace(".", "");

        protected void Page_Load(object sender, EventArgs e)
        {
            // True only when Startup found and read AzureAD.config.
            if (Startup.UseAzureAD)
                UseAzureAD();
            else
            {
                if (!string.IsNullOrWhiteSpace(Request.Params["signout"]))
                {
                    Response.Redirect("~/");
                    Response.End();
                }
            }
        }

        private void UseAzureAD()
        {
            // Sign-out
            if (!string.IsNullOrWhiteSpace(Request.Params["signout"]))
            {
                HttpContext.Current.GetOwinContext().Authentication.SignOut();
                return;
            }

            // If user is not authenticate, asks for the authentication
            if (!Request.IsAuthenticated)
            {
                // Returning here skips the cookie because there is no identity yet.
                HttpContext.Current.GetOwinContext().Authentication.Challenge(new AuthenticationProperties(), "OpenIdConnect");
                return;
            }

            // Save the identity into a crypted cookie
            var content = new Dictionary<string, string> {
        { "guid", Guid.NewGuid().ToString() },
        { "expiredAt", DateTime.Now.AddMinutes(1.0).ToOADate().ToString(CultureInfo.InvariantCulture) },
        { "identity", ClaimsPrincipal.Current.Identity.Name }
      };

            // The entries are escaped, joined as key=value pairs with &, AES-encrypted with the
            // key Startup read from Syvonix.config, and returned as Base64; expiredAt is an OLE
            // Automation date written in invariant culture so the decimal separator is always a
            // dot.
            var encryptedText = ElvoZa.Security.Cryptography.EncryptDictionary(content, Startup.SyvonixVistaEncryptionKey);

            // Base64 can contain +, / and =, so the text is URL-encoded before going into the
            // cookie.
            var cookie = new HttpCookie("syvonixVistaAzure", Server.UrlEncode(encryptedText))
            {
                // Only accept https access
                Secure = true,
                // Set to expire before writting the X-Identity in the ashx
                Expires = DateTime.Now.AddMinutes(5.0)
            };

            Response.AppendCookie(cookie);
        }
    }
}
