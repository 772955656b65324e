namespace Analysis.UserData
{
    /// <summary>
    /// Report of the portfolio operations
    /// </summary>
    public interface IPortfolioReport
    {
        /// <summary>The path of the report file</summary>
        string FilePath
        {
            // Read-only location of the report file that Append and AppendTitle write to.
            get;
        }

        /// <summary>Append a message in the report</summary>
        void Append(string Message);

        /// <summary>Append a title in the report</summary>
        void AppendTitle(string Message);
    }
}
