/*
 * Holds the options for one export: target format, output file name or whether it comes from the
 * title, whether to skip the summary, and the starting number for numbering, each defaulted by the
 * constructor.
 */
using System;

namespace VelsaTix.Export
{
    public class ExportSettings
    {
        public ExportSettings(string fileName = "", eFormat format = eFormat.None, bool fileNameFromTitle = false, bool skipSummary = false, int numerationStartAt = 0)
        {
            FileName = fileName;
            Format = format;
            FileNameFromTitle = fileNameFromTitle;
            SkipSummary = skipSummary;
            NumerationStartAt = numerationStartAt;
        }

        public eFormat Format { get; set; }

        public String FileName { get; set; }

        public bool FileNameFromTitle { get; set; }

        public bool SkipSummary { get; set; }

        public int NumerationStartAt { get; set; }

        public enum eFormat
        {
            None,
            Excel,
            Iris
        }
    }
}
