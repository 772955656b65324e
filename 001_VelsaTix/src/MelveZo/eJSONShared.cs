/*
 * Holds the key names written into JSON output, so every writer spells each key the same way.
 */
namespace MelveZo {
    public sealed class eJSONShared
    {
        public const string Md5 = "md5";
        public const string Token = "token";
        public const string GUID = "guid";
        public const string Id = "id";
        public const string Name = "name";
        public const string Description = "description";
        public const string Definition = "definition";
        public const string Type = "type";
        public const string Visible = "visible";
        /// <summary>
        /// Level, SubPopulation, Weighting and Universe are the keys written by JSONBuilder's
        /// item-property overloads.
        /// </summary>
        public const string Level = "level";
        public const string SubPopulation = "subPopulation";
        public const string Universe = "universe";
        public const string Weighting = "weighting";
        public const string Bold = "bold";
        public const string Italic = "italic";
        public const string Underline = "underline";
        public const string ForeColor = "foreColor";
        public const string BackColor = "backColor";
        public const string Properties = "properties";
    }
}
