namespace VelsaTix.Core
{
    /// <summary>
    /// Shared JSon properties
    /// </summary>
    public sealed class eJSONShared
    {
        /// <summary>
        /// Json md5 property
        /// </summary>
        public const string Md5 = "md5";
        /// <summary>
        /// Json created by property
        /// </summary>
        public const string CreatedBy = "createdBy";
        /// <summary>
        /// Json token property
        /// </summary>
        public const string Token = "token";
        /// <summary>
        /// Json guid propety
        /// </summary>
        public const string GUID = "guid";
        /// <summary>
        /// Json id property
        /// </summary>
        public const string Id = "id";
        /// <summary>
        /// Json name name
        /// </summary>
        public const string Name = "name";
        /// <summary>
        /// Json isDeleted property
        /// </summary>
        public const string IsDeleted = "isDeleted";
        /// <summary>
        /// Json description property
        /// </summary>
        public const string Description = "description";
        /// <summary>
        /// Json definition property
        /// </summary>
        public const string Definition = "definition";
        /// <summary>
        /// Json type property
        /// </summary>
        public const string Type = "type";
        /// <summary>
        /// Json visible property
        /// </summary>
        public const string Visible = "visible";
        /// <summary>
        /// Json level property
        /// </summary>
        public const string Level = "level";
        /// <summary>
        /// Plural form of the level key, kept beside the singular so both spellings share one
        /// source.
        /// </summary>
        public const string Levels = "levels";
        /// <summary>
        /// Json sub population property
        /// </summary>
        public const string SubPopulation = "subPopulation";
        /// <summary>
        /// Json universe property
        /// </summary>
        public const string Universe = "universe";
        /// <summary>
        /// Json weighting property
        /// </summary>
        public const string Weighting = "weighting";
        /// <summary>
        /// Text style keys; the values are the exact names written into JSON, so changing a value
        /// changes the output format for every consumer.
        /// </summary>
        public const string Bold = "bold";
        public const string Italic = "italic";
        public const string Underline = "underline";
        public const string ForeColor = "foreColor";
        public const string BackColor = "backColor";
        /// <summary>
        /// Json properties property
        /// </summary>
        public const string Properties = "properties";
    }

}
