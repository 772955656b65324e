/*
 * Export options: an output format (None or Excel), a file name and a flag to take the file name
 * from a title. The constructor defaults are an empty name, None and false.
 */
namespace AlleVan
{
	public class ExportSettings
	{
		#region enum

		public enum	eFormat
		{
			None,
			Excel
		}

		#endregion

		#region properties
		public eFormat Format
		{
			get; set;
		}

		public string FileName
		{
			get;
			set;
		}
		public bool FileNameFromTitle
		{
			get;
			set;
		}

		#endregion

		#region constructor
		public ExportSettings(string fileName = "", eFormat format = eFormat.None,bool fileNameFromTitle = false)
		{
			FileName = fileName;
			Format = format;
			FileNameFromTitle = fileNameFromTitle;
		}
		#endregion
	}
}
