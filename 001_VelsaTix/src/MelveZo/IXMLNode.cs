using System;

namespace MelveZo
{
	/// <summary>
	/// Minimal XML node model used to build chart data.
	/// </summary>
	public interface IXmlNode
	{
		string Name {set; get;}
		IXmlAttributeCollection Attributes{set; get;}
		string Value{set;get;}
		bool IsSingleTag{get;set;} // when parsing the node, this property is used to know whether this tag must be closed or not
		/// <summary>
		/// Only element, text and end-element node types are defined.
		/// </summary>
		eXmlNodeType Type{get;set;}
		string ToXml();
	}
}
