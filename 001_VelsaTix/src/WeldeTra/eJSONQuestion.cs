/*
 * Groups the string keys for question entries as constants, so every caller shares one spelling.
 */
namespace WeldeTra
{
    public sealed class eJSONQuestion
    {
        public const string Key = "key";
        public const string Shortcut = "shortcut";
        public const string Caption = "caption";
        public const string Children = "children";
        public const string Sort = "sort";
        public const string Statistic = "statistic";
        public const string Aggregation = "aggregation";
        /// <summary>
        /// Only this key is camel case; the others are single lowercase words.
        /// </summary>
        public const string BreakAfter = "breakAfter";
    }

}
