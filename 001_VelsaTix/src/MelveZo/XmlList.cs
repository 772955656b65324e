/*
 * Keeps an ordered list of XmlListItem and moves it to and from a flat XML text: an items root
 * holding one self-closing item element per entry, optionally through a UTF-8 file. Each item
 * keeps id, caption and type in the fixed attributes id, c and t, and keeps every other attribute
 * in a HashList, so reading and writing back carries the extra attributes along. Read and Write
 * report failure as false and keep the exception in LastException.
 */
using System;
using System.Collections;
using System.Xml;
using System.Xml.Schema;
using System.Text;
using System.IO;

namespace MelveZo
{
	/// <summary>
	/// This class contains XmlListItem.
	/// </summary>
	public class XmlList
	{
		private const string XML_ROOT = "items";
		private ArrayList m_arrItems;
		/// <summary>
		/// Holds the last failure seen by Read or Write; a later success leaves it in place.
		/// </summary>
		private Exception m_MyLastException = null;

		public XmlList()
		{
			m_arrItems = new ArrayList();
		}

		public XmlListItem this[int Index]
		{
			get
			{
				return (XmlListItem)m_arrItems[Index];
			}
			set
			{
				m_arrItems[Index] = value;
			}
		}

		public int Count
		{
			get
			{
				return m_arrItems.Count;
			}
		}

		public Exception LastException
		{
			get{return m_MyLastException;}
		}

		public void Add(XmlListItem Item)
		{
			m_arrItems.Add(Item);
		}

		public string ToXml()
		{
			string xmlData = "<" + XmlList.XML_ROOT + ">";
			for(int i=0; i<this.Count; i++)
			{
				xmlData += this[i].ToXml();
			}
			xmlData += "</" + XmlList.XML_ROOT + ">";
			return xmlData;
		}

		/// <summary>
		/// Appends to the current items rather than replacing them, and builds an item from every
		/// child node of the document element whatever its name. Malformed XML throws here, and
		/// Read turns that into false.
		/// </summary>
		public void FromXml(string Xml)
		{
			XmlDocument xmlDoc = new XmlDocument();
			// With XmlResolver null, no external resources referenced by the text are fetched
			// while loading.
			xmlDoc.XmlResolver = null;
			xmlDoc.LoadXml(Xml);
			for(int i=0; i<xmlDoc.DocumentElement.ChildNodes.Count; i++)
			{
				this.Add(new XmlListItem(xmlDoc.DocumentElement.ChildNodes[i]));
			}
		}

		public bool Read(string FileName)
		{
			try
			{
				StreamReader objReader = new StreamReader(FileName);
				string xmlValue = objReader.ReadToEnd();
				objReader.Close();
				this.FromXml(xmlValue);
				return true;
			}
			catch(System.Exception ex)
			{
				m_MyLastException = ex;
				return false;
			}
		}

		public bool Write(string FileName)
		{
			try
			{
				StreamWriter objWriter = new StreamWriter(FileName, false, System.Text.Encoding.UTF8);
				objWriter.Write(this.ToXml());
				objWriter.Close();
				return true;
			}
			catch(System.Exception ex)
			{
				m_MyLastException = ex;
				return false;
			}
		}
	}

	public class XmlListItem
	{
		private const string XML_NAME_ITEM = "item";
		private const string XML_ATT_ID = "id";
		private const string XML_ATT_CAPTION = "c";
		private const string XML_ATT_TYPE = "t";
		private string m_strId = string.Empty;
		private string m_strCaption = string.Empty;
		private int m_nType = 0;
		private HashList m_arrProps = new HashList();

		public XmlListItem(string Id, int Type, string Caption)
		{
			m_strId = Id;
			m_nType = Type;
			m_strCaption = Caption;
		}

		/// <summary>
		/// If any of id, t or c is missing, the item keeps its empty id and caption, type 0 and no
		/// extra properties. Otherwise the type is read through Converter.ToInt.
		/// </summary>
		public XmlListItem(XmlNode Node)
		{
			XmlAttributeCollection attributes = Node.Attributes;
            if (attributes[XML_ATT_ID] == null)
            {
                return;
            }
            if (attributes[XML_ATT_TYPE] == null)
            {
                return;
            }
            if (attributes[XML_ATT_CAPTION] == null)
            {
                return;
            }
            m_strId = attributes[XML_ATT_ID].Value;
            m_strCaption = attributes[XML_ATT_CAPTION].Value;
            m_nType = Converter.ToInt(attributes[XML_ATT_TYPE].Value);
            for (int i = 0; i < attributes.Count; i++)
            {
                // The ContainsKey test keeps HashList.Add, whose Hashtable refuses a repeated key,
                // from throwing.
                if ((attributes[i].Name != XML_ATT_ID)
                && (attributes[i].Name != XML_ATT_CAPTION)
                && (attributes[i].Name != XML_ATT_TYPE)
                && (!m_arrProps.ContainsKey(attributes[i].Name)))
                {
                    m_arrProps.Add(attributes[i].Name, attributes[i].Value);
                }
            }			
		}

		public string Id
		{
			get{return m_strId;}
			set{m_strId = value;}
		}

		public int Type
		{
			get{return m_nType;}
			set{m_nType = value;}
		}

		public string Caption
		{
			get{return m_strCaption;}
			set{m_strCaption = value;}
		}

		public HashList AdditionalProps
		{
			get{return m_arrProps;}
			set{m_arrProps = value;}
		}

		public string ToXml()
		{
			String xmlData = "<" + XML_NAME_ITEM;
			xmlData += String.Format(" {0}=\"{1}\"", new string[]{XML_ATT_ID, Converter.HTMLEncode(this.m_strId)});
			xmlData += String.Format(" {0}=\"{1}\"", new string[]{XML_ATT_CAPTION, Converter.HTMLEncode(this.m_strCaption)});
			xmlData += String.Format(" {0}=\"{1}\"", new string[]{XML_ATT_TYPE, Converter.HTMLEncode(this.m_nType.ToString())});
			for(int i=0; i<m_arrProps.Count; i++)
			{
				// Extra properties are written in insertion order, with their keys used as
				// attribute names as they are. Only the values go through Converter.HTMLEncode.
				xmlData += String.Format(" {0}=\"{1}\"", new string[]{this.m_arrProps.GetKey(i), Converter.HTMLEncode(this.m_arrProps[i].ToString())});
			}
			xmlData += "/>";
			return xmlData;
		}
	}
}
