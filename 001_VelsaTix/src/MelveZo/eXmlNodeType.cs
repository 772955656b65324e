/*
 * Element, text and end-element node kinds, with codes 1, 3 and 15 as in System.Xml.XmlNodeType.
 */
namespace MelveZo
{
	public enum eXmlNodeType
	{
		Element = 1,
		Text = 3,
		EndElement = 15
	}
}
