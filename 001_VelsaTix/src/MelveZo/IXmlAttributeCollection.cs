/*
 * A list of attributes with lookup and an existence test by name, which renders all its attributes
 * as text.
 */
namespace MelveZo
{
	public interface IXmlAttributeCollection : IBasicList<IXmlAttribute>
	{
		IXmlAttribute this[string Name]{set;get;}
		bool Contains(string Name);
		string ToXmlAttributes();
	}
}
