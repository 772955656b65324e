/*
 * Resolves a Windows principal to a plain account name that Active Directory confirms exists, or
 * to an empty string. GetCurrentSAMAccountName strips any domain prefix, and IsUserExist then
 * searches for a person/user object with that sAMAccountName under a root built by
 * GetDirectoryEntry from the settings. Directory failures are logged through VelsaTixApi and
 * treated as "no such user".
 */
using System;
using System.DirectoryServices;
using System.Security.Principal;
using System.Text;
using VelsaTix.Core;
using VelsaTix.Survey;

namespace VelsaTix.Exchange
{
    public static class ActiveDirectoryWrapper
    {
        /// <summary>
        /// Builds the search root from the configured LDAP path and numeric authentication flags;
        /// returns null when the path is "auto" and the domain root cannot be read, which
        /// IsUserExist takes as user not found.
        /// </summary>
        private static DirectoryEntry GetDirectoryEntry()
        {
            AppSettings settings = AppSettings.GetInstance();
            string ldapPath = settings[AppSettings.eKey.ActiveDirectoryPath];
            AuthenticationTypes authenticationType = (AuthenticationTypes)Converter.ToInt(settings[AppSettings.eKey.ActiveDirectoryAuthenticationType]);

            if (ldapPath == "auto")
            {
                try
                {
                    DirectoryEntry objRootDSE = new DirectoryEntry("LDAP://rootDSE");
                    ldapPath = "LDAP://" + objRootDSE.Properties["defaultNamingContext"].Value;
                }
                catch (Exception ex)
                {
                    VelsaTixApi.TriggerLogEvent(null, new LogEventArgs(ContextFactory.CreateNewContext(null), ex));
                    return null;
                }
            }

            DirectoryEntry de = new DirectoryEntry
                {
                    Path = ldapPath, 
                    AuthenticationType = authenticationType
                };

            return de;
        }

        /// <summary>
        /// Escapes each character with meaning in an LDAP filter as a backslash plus two hex
        /// digits, so "a*b" becomes "a\2ab" and matches literally instead of acting as a wildcard;
        /// null gives an empty string.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (value == null) return string.Empty;
            StringBuilder escaped = new StringBuilder();
            foreach (char ch in value)
            {
                switch (ch)
                {
                    case '\\':
                        escaped.Append(@"\5c");
                        break;
                    case '*':
                        escaped.Append(@"\2a");
                        break;
                    case '(':
                        escaped.Append(@"\28");
                        break;
                    case ')':
                        escaped.Append(@"\29");
                        break;
                    case '\0':
                        escaped.Append(@"\00");
                        break;
                    default:
                        escaped.Append(ch);
                        break;
                }
            }
            return escaped.ToString();
        }

        private static bool IsUserExist(string userName)
        {
            DirectoryEntry de = GetDirectoryEntry();
            if (de == null) return false;

            using (de)
            using (DirectorySearcher deSearch = new DirectorySearcher
                {
                    SearchRoot = de, 
                    Filter = string.Format("(&(objectCategory=person)(objectClass=user) (sAMAccountName={0}))", EscapeLdapFilterValue(userName))
                })
            try
            {
                using (SearchResultCollection results = deSearch.FindAll())
                    return results.Count > 0;
            }
            catch (Exception ex)
            {
                VelsaTixApi.TriggerLogEvent(null, new LogEventArgs(ContextFactory.CreateNewContext(null), ex));
                return false;
            }
        }


        public static String GetCurrentSAMAccountName(IPrincipal requestUserPrincipal)
        {
            if (requestUserPrincipal == null || requestUserPrincipal.Identity == null)
                return string.Empty;

            string name = requestUserPrincipal.Identity.Name;

            int loc = name.IndexOf(@"\", StringComparison.Ordinal);
            // Only a backslash after at least one character counts as a domain separator:
            // "DOMAIN\jdoe" becomes "jdoe", while a name starting with a backslash is left
            // unchanged.
            if (loc > 0)
            {
                name = name.Remove(0, loc + 1);
            }

            if (name == string.Empty)
                return string.Empty;

            return IsUserExist(name) ? name : string.Empty;
        }
    }
}
