using System;
using System.Collections;
using System.Web;
using System.Xml;
using System.Text;

namespace MelveZo
{
    [Serializable]
    public class HashList
    {
        private const string XML_NAME_ROOT = "list";
        private const string XML_NAME_ITEM = "item";
        private const string XML_ATT_KEY = "key";
        private const string XML_ATT_VALUE = "value";
        private ArrayList m_arrList;
        private Hashtable m_KeyToIndex;
        private Hashtable m_IndexToKey;

        public HashList()
        {
            m_arrList = new ArrayList();
            m_KeyToIndex = new Hashtable();
            m_IndexToKey = new Hashtable();
        }

        public object this[int Index]
        {
            get
            {
                return m_arrList[Index];
            }
            set
            {
                m_arrList[Index] = value;
            }
        }

        /// <summary>
        /// A key that isn't present throws, because a null index is unboxed. The setter only
        /// replaces a value and never adds a key; use Add for that.
        /// </summary>
        public object this[string Key]
        {
            get
            {
                return m_arrList[(int)m_KeyToIndex[Key]];
            }
            set
            {
                m_arrList[(int)m_KeyToIndex[Key]] = value;
            }
        }

        public int Count
        {
            get
            {
                return m_arrList.Count;
            }
        }

        /// <summary>
        /// Key must be new and not null. Hashtable.Add throws ArgumentException for a duplicate.
        /// </summary>
        public int Add(string Key, object Value)
        {
            int index = m_arrList.Add(Value);
            m_KeyToIndex.Add(Key, index);
            m_IndexToKey.Add(index, Key);
            return index;
        }

        /// <summary>
        /// Every later item moves up one place. Example: for keys a, b, c at 0, 1, 2, removing "a"
        /// maps b to 0 and c to 1. Index 2 is then dropped, and finally list slot 0 is removed.
        /// </summary>
        public void Remove(string Key)
        {
            //the items position has been altered
            if (!m_KeyToIndex.ContainsKey(Key))
            {
                return;
            }
            int index = Converter.ToInt(m_KeyToIndex[Key].ToString());
            if (index < m_arrList.Count - 1)
            {
                //correct all items under the index
                for (int i = index + 1; i < m_arrList.Count; i++)
                {
                    string currentKey = m_IndexToKey[i].ToString();
                    //because the item has moved up we need to remap the index
                    this.m_KeyToIndex[currentKey] = i - 1;

                    //the Index is now i-1 instead of i
                    m_IndexToKey[i - 1] = currentKey;

                }
            }
            //finally delete the item
            m_KeyToIndex.Remove(Key);
            // After the shift, the last index holds a stale key. When the removed item was the
            // last one, this is its own entry. Count is read before RemoveAt shrinks the list.
            m_IndexToKey.Remove(m_arrList.Count - 1);

            m_arrList.RemoveAt(index);
        }

        /// <summary>
        /// An index at or beyond Count is ignored. A negative index throws, because there is no key
        /// to look up.
        /// </summary>
        public void RemoveAt(int Index)
        {
            if (Index >= m_arrList.Count)
            {
                return;
            }
            string theKey = m_IndexToKey[Index].ToString();
            this.Remove(theKey);
        }

        public bool ContainsKey(string Key)
        {
            return m_KeyToIndex.ContainsKey(Key);
        }

        public string GetKey(int Index)
        {
            // Returns null for an index with no item.
            return (string)m_IndexToKey[Index];
        }

        /// <summary>
        /// Shallow copy: the values are shared and the order is kept.
        /// </summary>
        public HashList GetCopy()
        {
            HashList newList = new HashList();
            for (int i = 0; i < m_arrList.Count; i++)
            {
                newList.Add(m_IndexToKey[i].ToString(), m_arrList[i]);
            }
            return newList;
        }

        public void Clear()
        {
            m_arrList.Clear();
            m_KeyToIndex.Clear();
            m_IndexToKey.Clear();
        }

        public string ToXml()
        {
            return this.ToXml(HashList.XML_NAME_ROOT,
                HashList.XML_NAME_ITEM,
                HashList.XML_ATT_KEY);
        }

        public string ToXml(bool IsValueAsAttributes)
        {
            if (!IsValueAsAttributes)
            {
                return this.ToXml();
            }
            else
            {
                return this.ToXml(HashList.XML_NAME_ROOT,
                    HashList.XML_NAME_ITEM,
                    HashList.XML_ATT_KEY,
                    HashList.XML_ATT_VALUE);
            }
        }

        /// <param name="RootName">Example: 'list'</param>
        /// <param name="ItemName">Example: 'item'</param>
        /// <param name="AttKeyName">Example: 'key'</param>
        /// <remarks>
        /// The returned value will look like:
        /// &lt;list&gt;
        /// 	&lt;item key="THE_KEY"&gt;VALOR&lt;/item&gt;
        ///     &lt;item key="THE_KEY"&gt;VALOR&lt;/item&gt;
        /// &lt;/list&gt;
        /// </remarks>
        public string ToXml(string RootName, string ItemName, string AttKeyName)
        {
            return this.ToXml(RootName, ItemName, AttKeyName, string.Empty);
        }

        /// <param name="RootName">Example: 'list'</param>
        /// <param name="ItemName">Example: 'item'</param>
        /// <param name="AttKeyName">Example: 'key'</param>
        /// <param name="AttValueName">If '' then custom value will be store inside the ItemNode, otherwise it is stored in this attribute. Example: 'value'</param>
        /// <remarks>
        /// The returned value will look like:
        /// &lt;list&gt;
        /// 	&lt;item key="THE_KEY" value="THE_CUSTOM_VALUE"/&gt;
        ///     &lt;item key="THE_KEY" value="THE_CUSTOM_VALUE"/&gt;
        /// &lt;/list&gt;
        /// </remarks>
        public string ToXml(string RootName, string ItemName, string AttKeyName, string AttValueName)
        {
            string itemName = ItemName;

            if (itemName == string.Empty)
            {
                itemName = HashList.XML_NAME_ITEM;
            }
            string attKeyName = AttKeyName;

            if (attKeyName == string.Empty)
            {
                attKeyName = HashList.XML_ATT_KEY;
            }

            // The item and key names are written as given. They must be valid XML names and must
            // contain no braces, because the result is used as a format string.
            string xmlFormat = "<" + itemName + " " + attKeyName + "=\"{0}\"";

            if (AttValueName != string.Empty)
            {
                //store the value in the attribute (to be xhtml)
                xmlFormat = xmlFormat + " " + AttValueName + "=\"{1}\"/>";
            }
            else
            {

                xmlFormat = xmlFormat + ">{1}</" + itemName + ">";
            }

            return this.ToXml(RootName, xmlFormat);
        }

        /// <summary>
        /// Returns an xml string where each item is written with ItemFormat.
        /// {0} will be the "key" value of the object
        /// and {1} will be the "value".
        /// </summary>
        /// <param name="RootName"></param>
        /// <param name="ItemFormat">must contains at least two parameters: {0} is the KEY, {1} is the item</param>
        /// <returns></returns>
        public string ToXml(string RootName, string ItemFormat)
        {
            string rootName = RootName;

            if (rootName == string.Empty)
            {
                rootName = HashList.XML_NAME_ROOT;
            }

            StringBuilder returnValue = new StringBuilder();
            returnValue.Append("<" + rootName + ">");
            for (int i = 0; i < this.Count; i++)
            {
                //ie: the key can be equal to  #hash
                string key = m_IndexToKey[i].ToString();

                // Key and value are encoded, so quotes and "<" in the data stay text. Every value
                // must be non-null for ToString.
                returnValue.AppendFormat(ItemFormat,
                    HttpUtility.HtmlEncode(key),
                    HttpUtility.HtmlEncode(m_arrList[i].ToString()));

            }
            returnValue.Append("</" + rootName + ">");
            return returnValue.ToString();
        }

        public bool FromXml(string Xml)
        {
            return this.FromXml(Xml, HashList.XML_NAME_ROOT, HashList.XML_NAME_ITEM, HashList.XML_ATT_KEY);
        }

        /// <summary>
        /// Reconstruct the current hashtable with the custom Xml.
        /// </summary>
        /// <param name="Xml">The xml code. Which is like: <![CDATA[&lt;list&gt;&lt;items key="keyA"&gt;Item A&dlt;/items&gt;&lt;items key="keyB"&gt;Item B&dlt;/items&gt;&lt;/list&gt;]]></param>
        /// <param name="RootName">example 'list' for <![CDATA[ &lt;list&gt;]]></param>
        /// <param name="ItemName">example 'items' for <![CDATA[&lt;list&gt;&lt;items key="keyA"&gt;Item A&dlt;/items&gt;&lt;items key="keyB"&gt;Item B&dlt;/items&gt;&lt;/list&gt;]]></param>
        /// <param name="AttKeyName">example 'key' for <![CDATA[&lt;list&gt;&lt;items key="keyA"&gt;Item A&dlt;/items&gt;...]]></param>
        /// <remarks>
        /// The returned value must look like:
        /// <![CDATA[
        /// &lt;list&gt;
        /// 	&lt;items key="THE_KEY"&gt;THE_CUSTOM_INNER_TEXT&lt;/items&gt;
        ///     &lt;items key="THE_KEY"&gt;THE_CUSTOM_INNER_TEXT&lt;/items&gt;
        /// &lt;/list&gt;
        /// ]]>
        /// </remarks>
        /// <returns></returns>
        public bool FromXml(string Xml, string RootName, string ItemName, string AttKeyName)
        {
            return this.FromXml(Xml, RootName, ItemName, AttKeyName, string.Empty);
        }

        /// <summary>
        /// Reconstruct the current hashtable with the custom Xml.
        /// </summary>
        /// <param name="Xml">The xml code. Which is like: <![CDATA[&lt;list&gt;&lt;items key="keyA" value="Item A"&gt;&lt;/items&gt;&lt;items key="keyB" value="Item B"&gt;&lt;/items&gt;&lt;/list&gt;]]></param>
        /// <param name="RootName">example 'list' for <![CDATA[ &lt;list&gt;]]></param>
        /// <param name="ItemName">example 'items' for <![CDATA[&lt;list&gt;&lt;items key="keyA" value="Item A"&gt;&lt;/items&gt;&lt;items key="keyB" value="Item B"&gt;&lt;/items&gt;&lt;/list&gt;]]></param>
        /// <param name="AttKeyName">example 'key' for <![CDATA[&lt;list&gt;&lt;items key="keyA" value="Item A"&gt;&lt;/items&gt;...]]></param>
        /// <param name="AttValueName">Example 'value' for <![CDATA[&lt;list&gt;&lt;items key="keyA" value="Item A"&gt;&lt;/items&gt;...]]> </param>
        /// <remarks>
        /// The returned value must look like:
        /// <![CDATA[
        /// &lt;list&gt;
        /// 	&lt;items key="THE_KEY" value="THE_CUSTOM_VALUE"&gt;&lt;/items&gt;
        ///     &lt;items key="THE_KEY" value="THE_CUSTOM_VALUE"&gt;&lt;/items&gt;
        /// &lt;/list&gt;
        /// ]]>
        /// </remarks>
        /// <returns></returns>
        public bool FromXml(string Xml, string RootName, string ItemName, string AttKeyName, string AttValueName)
        {
            string itemName = ItemName;

            if (itemName == string.Empty)
            {
                itemName = HashList.XML_NAME_ITEM;
            }
            string attKeyName = AttKeyName;

            if (attKeyName == string.Empty)
            {
                attKeyName = HashList.XML_ATT_KEY;
            }
            XmlDocument xmlList = new XmlDocument();
            // External DTDs and entities are not fetched while loading.
            xmlList.XmlResolver = null;
            try
            {
                // Malformed XML throws here, before Clear, so the list keeps its old items.
                xmlList.LoadXml(Xml);
                if (xmlList.GetElementsByTagName(RootName) == null)
                {
                    return false;
                }
                XmlNode root = xmlList.GetElementsByTagName(RootName)[0];
                // A missing root is only noticed below, after this Clear. The method then returns
                // false with an empty list.
                this.Clear();
                for (int i = 0; i < root.ChildNodes.Count; i++)
                {
                    XmlNode node = root.ChildNodes[i];

                    if (node.Name == itemName)
                    {
                        if (node.Attributes[attKeyName] != null)
                        {
                            // XmlDocument has already resolved the XML entities; HtmlDecode is
                            // applied on top of that.
                            string theKey = HttpUtility.HtmlDecode(node.Attributes[attKeyName].Value);
                            string theValue = string.Empty;
                            if (AttValueName != string.Empty && node.Attributes[AttValueName] != null)
                            {
                                theValue = HttpUtility.HtmlDecode(node.Attributes[AttValueName].Value);
                            }
                            // When the value attribute is missing or empty, the inner text is used
                            // instead.
                            if (theValue == string.Empty && node.InnerText != string.Empty)
                            {
                                theValue = HttpUtility.HtmlDecode(node.InnerText);
                            }

                            // Items with an empty key are skipped. A repeated key throws in Add,
                            // so the method returns false with only the items read so far.
                            if (theKey != string.Empty)
                            {
                                this.Add(theKey, theValue);
                            }
                        }
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
