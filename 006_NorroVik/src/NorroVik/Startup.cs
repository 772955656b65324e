/*
 * Configures OWIN when the application starts: it looks for AzureAD.config in the site's Custom
 * folder and then in the application path, and only when that file loads does it switch on Azure
 * AD mode, read the encryption key from the Syvonix.config path stored in the registry, and
 * register cookie and OpenID Connect middleware. Without the file nothing is registered and
 * UseAzureAD stays false. Index reads the static UseAzureAD and SyvonixVistaEncryptionKey on every
 * request.
 */
using Microsoft.Owin;
using Microsoft.Owin.Security.Cookies;
using Microsoft.Owin.Security.OpenIdConnect;
using Microsoft.Win32;
using Owin;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Xml;

namespace NorroVik
{
  /// <summary>
  /// Defines the owin configuration.
  /// </summary>
  public class Startup
  {
    /// <summary>
    /// Set only inside Configuration; false until a usable AzureAD.config is found.
    /// </summary>
    public static bool UseAzureAD { get; private set; }

    public void Configuration(IAppBuilder app)
    {
      // Read the AzureAD.config
      var azureConfig = GetAzureConfiguration();

      // No configuration found
      if (azureConfig == null)
        return;

      UseAzureAD = true;
      // Runs only in Azure AD mode; any problem locating the key throws out of Configuration.
      InitSyvonixVistaEncryptionKey();

      // Defines cookies and OpenID authentication
      app.SetDefaultSignInAsAuthenticationType(CookieAuthenticationDefaults.AuthenticationType);

      // Sign-in defaults to the cookie type, so the identity returned by OpenID Connect is kept in
      // this cookie.
      app.UseCookieAuthentication(new CookieAuthenticationOptions());

      // Authority is always present here because GetAzureConfiguration builds it when the file
      // omits it.
      app.UseOpenIdConnectAuthentication(
        new OpenIdConnectAuthenticationOptions
        {
          ClientId = azureConfig[AzureADKeys.ClientId],
          Authority = azureConfig[AzureADKeys.Authority],
          RedirectUri = azureConfig[AzureADKeys.RedirectUri]
        });
    }

    /// <summary>
    /// Names match the appSettings keys once the "ida:" prefix is removed, compared
    /// case-insensitively.
    /// </summary>
    private enum AzureADKeys
    {
      ClientId,
      Tenant,
      AADInstance,
      RedirectUri,
      Authority
    }

    /// <summary>
    /// Reads the AzureAD.config file from the Custom directory of the server.
    /// </summary>
    /// <returns>The configration contents. Null if it doesn't exist or cannot read.</returns>
    private IDictionary<AzureADKeys, string> GetAzureConfiguration()
    {
      var path = GetAzureConfigurationPath();

      if (string.IsNullOrWhiteSpace(path))
        return null;

      // A null resolver stops the loader from fetching external DTDs or entities.
      var doc = new XmlDocument { XmlResolver = null };

      try
      {
        doc.Load(path);
      }
      catch (Exception)
      {
        // A file that cannot be parsed is treated as absent, leaving Azure AD off.
        return null;
      }

      if (doc.DocumentElement?.ChildNodes == null)
        return null;

      var result = new Dictionary<AzureADKeys, string>();

      foreach (XmlNode subNode in doc.DocumentElement.ChildNodes)
      {
        if (subNode.Name != "appSettings")
          continue;

        foreach (XmlNode node in subNode.ChildNodes)
        {
          if (node.Attributes?["key"] == null) continue;
          if (node.Attributes?["value"] == null) continue;

          var key = node.Attributes["key"].Value;
          var value = node.Attributes["value"].Value;

          AzureADKeys parsed;

          // E.g. "ida:ClientId" becomes "ClientId" and parses to AzureADKeys.ClientId;
          // unrecognised keys are skipped, and a key listed twice makes Add throw.
          if (Enum.TryParse(key.Replace("ida:", ""), true, out parsed))
            result.Add(parsed, value);
        }

        // Only the first appSettings element is read.
        break;
      }

      // Once a file is found, a missing required key throws instead of disabling Azure AD.
      if (!result.ContainsKey(AzureADKeys.ClientId))
        throw new Exception("Missing `ida:ClientId` in the AzureAD.config");

      if (!result.ContainsKey(AzureADKeys.Tenant))
        throw new Exception("Missing `ida:Tenant` in the AzureAD.config");

      if (!result.ContainsKey(AzureADKeys.AADInstance))
        throw new Exception("Missing `ida:AADInstance` in the AzureAD.config");

      if (!result.ContainsKey(AzureADKeys.RedirectUri))
        throw new Exception("Missing `ida:RedirectUri` in the AzureAD.config");

      // Builds the authority from the instance format and the tenant
      if (!result.ContainsKey(AzureADKeys.Authority))
      {
        var aadInstance = result[AzureADKeys.AADInstance];
        var tenant = result[AzureADKeys.Tenant];

        // AADInstance is used as a format string with the tenant as {0}, e.g. "base/{0}" with
        // tenant "abc" gives "base/abc".
        result.Add(AzureADKeys.Authority, string.Format(CultureInfo.InvariantCulture, aadInstance, tenant));
      }

      return result;
    }

    public static string SyvonixVistaEncryptionKey { get; private set; }

    private static void InitSyvonixVistaEncryptionKey()
    {
      var registryKey = Registry.LocalMachine.OpenSubKey(@"Software\Jordan Example\SyvonixVistaServer\Settings\");

      if (registryKey == null)
        throw new Exception("Could not read the registry to access the Syvonix.config");

      // The registry value holds the full path of Syvonix.config.
      var configPath = registryKey.GetValue("SyvonixConfigPath").ToString();

      registryKey.Close();

      if (string.IsNullOrWhiteSpace(configPath))
        throw new Exception("Invalid path for the Syvonix.config in the registry");

      var doc = new XmlDocument { XmlResolver = null };
      doc.Load(configPath);

      if (doc.DocumentElement == null)
        throw new Exception("Invalid Syvonix.config file");

      var appSettings = doc.DocumentElement.ChildNodes.Cast<XmlNode>()
          .FirstOrDefault(node => node.Name == "appSettings");

      if (appSettings == null)
        throw new Exception("Could not find the appSettings node in the Syvonix.Config");

      // The key is the appSettings child whose id attribute is "EncryptionKey"; its value is taken
      // from the v attribute.
      var encryptionSetting = appSettings.ChildNodes.Cast<XmlNode>()
          .FirstOrDefault(node => node.Attributes?["id"]?.Value == "EncryptionKey");

      if (string.IsNullOrEmpty(encryptionSetting?.Attributes?["v"]?.Value))
        throw new Exception("Could not find the EncryptionKey in the Syvonix.config");

      SyvonixVistaEncryptionKey = encryptionSetting.Attributes["v"].Value;
    }

    /// <summary>
    /// Locates the AzureAD.config file.
    /// </summary>
    /// <returns>The path of the file, or null if it cannot be found.</returns>
    private static string GetAzureConfigurationPath()
    {
      var cxt = HttpContext.Current;

      // With no current request there is nothing to map paths against, so Azure AD stays off.
      if (cxt == null)
        return null;

      // First: Looks in /Custom from the root path
      var path = cxt.Server.MapPath("~/Custom");

      if (!string.IsNullOrEmpty(path))
      {
        // The separator is added so the file name is appended as a child of the folder.
        if (!path.EndsWith("\\"))
          path += "\\";

        path += "AzureAD.config";
        
        if (System.IO.File.Exists(path))
          return path;
      }

      // Second: Inside /bin
      try
      {
        // ~/bin/ is used only if reading PhysicalApplicationPath throws.
        path = cxt.Request.PhysicalApplicationPath;
      }
      catch (Exception)
      {
        path = cxt.Server.MapPath("~/bin/");
      }

      if (string.IsNullOrEmpty(path))
        return null;

      if (!path.EndsWith("\\"))
        path += "\\";

      path += "AzureAD.config";

      // Null here means neither location holds the file, which disables Azure AD.
      return !System.IO.File.Exists(path) ? null : path;
    }
  }
}
