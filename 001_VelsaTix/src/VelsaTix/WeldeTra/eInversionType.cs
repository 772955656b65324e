namespace VelsaTix.WeldeTra
{
    /// <summary>
    /// FromScratch is zero, the default.
    /// </summary>
    public enum eInversionType
    {
        /// <summary>
        /// Default
        /// Inversion from starch</summary>
        FromScratch,
        /// <summary>
        /// Do a fast check if the inversion is up-to-date</summary>
        VerifyInversionIfExisting,
        /// <summary>
        /// Do a quick check if the inversion is up-to-date, if not do a inversion from scratch
        /// </summary> 
        VerifyOrCreate,
        /// <summary>
        /// Incremental inversion.
        /// </summary>
        Incremental
    }
}
