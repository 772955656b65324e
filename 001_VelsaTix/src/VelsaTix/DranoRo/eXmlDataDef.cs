/*
 * Fixed element and attribute name strings for XML data, shared as constants.
 */
namespace VelsaTix.DranoRo
{
	public class eXmlDataDef
	{
		public const string NAME_PROPERTY = "prop";
		public const string NAME_LINK = "href";		
		public const string ATT_NAME = "name";	
		public const string ATT_VALUE = "value";
		public const string NAME_ROOT = "root";
	}
}
