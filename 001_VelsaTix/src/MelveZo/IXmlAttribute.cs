/*
 * A name and value pair that renders itself as attribute text.
 */
namespace MelveZo
{
	public interface IXmlAttribute
	{
		string Name {set;get;}
		string Value {set;get;}
		string ToXmlAttribute();
	}
}
