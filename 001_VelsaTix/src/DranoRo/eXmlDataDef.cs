/*
 * Holds string constants for the cell-properties XML that ChartDataBase.GetHrefProperty reads.
 */
namespace DranoRo
{
	/// <summary>
	/// Summary description for eXmlDataDef.
	/// </summary>
	public class eXmlDataDef
	{
		public const string NAME_PROPERTY = "prop";
		/// <summary>
		/// GetHrefProperty returns the "value" attribute of the first child whose "name" attribute
		/// equals this.
		/// </summary>
		public const string NAME_LINK = "href";
		public const string ATT_NAME = "name";
		public const string ATT_VALUE = "value";

		public const string NAME_ROOT = "root";

		public eXmlDataDef()
		{
		}
	}
}
