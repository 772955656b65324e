using System.Collections.Generic;

namespace VelsaTix.Survey.UserData
{
    /// <summary>
    /// List of supported key for resources in portfolio link
    /// </summary>
    public static class PortfolioLinkResourceKeys
    {
        /// <summary>
        /// Left logo
        /// </summary>
        public const string LogoLeft = "logoLeft";

        /// <summary>
        /// Right logo
        /// </summary>
        public const string LogoRight = "logoRight";

        /// <summary>
        /// Left footer logo
        /// </summary>
        public const string FooterLeft = "footerLeft";

        /// <summary>
        /// Right footer logo
        /// </summary>
        public const string FooterRight = "footerRight";

        /// <summary>
        /// Check is key required resource id
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static bool IsRequireResourceId(string key)
        {
            // Only the two header logos need a resource id; footer keys return false here even
            // though they are accepted keys.
            return key == LogoLeft || key == LogoRight;
        }

        /// <summary>
        /// Check is key required url format action
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static bool IsRequireUrlFormatAction(string key)
        {
            // Same two keys as the resource id check, so a key that needs a resource id also needs
            // a URL format action.
            return key == LogoLeft || key == LogoRight;
        }

        /// <summary>
        /// Check is key available
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static bool IsAvailableKey(string key)
        {
            // Exact, case-sensitive match against the four constants; null or any other spelling
            // returns false.
            return key == LogoLeft || key == LogoRight || key == FooterLeft || key == FooterRight;
        }
    }
}
