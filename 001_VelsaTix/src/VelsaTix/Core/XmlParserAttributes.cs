/*
 * Keeps attributes in list order with a side Hashtable from each name to its position, for lookup
 * by name. Add skips names already present, and each other change to the list rebuilds or clears
 * the index so positions match.
 */
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;

namespace VelsaTix.Core
{
    /// <summary>
    /// Object for uses an IXmlAttributeCollection
    /// </summary>
    [ComVisible(false)]
    public class XmlParserAttributes : BasicListBase<IXmlAttribute>, IXmlAttributeCollection
    {
        /// <summary>
        /// Name to list index; it must change whenever items are added, removed, inserted or
        /// cleared.
        /// </summary>
        private readonly Hashtable _indexByName = new Hashtable();

        /// <summary>
        /// Return an IXmlAttribute by this name
        /// </summary>
        public IXmlAttribute this[string name]
        {
            get
            {
                // Unknown names give null instead of throwing.
                if (!_indexByName.ContainsKey(name)) return null;

                int index = (int)_indexByName[name];
                return this[index];
            }
            set
            {
                // Unknown names are ignored; a replacement with a different Name stays indexed
                // under the old name.
                if (!_indexByName.ContainsKey(name)) return;

                int index = (int)_indexByName[name];
                this[index] = value;
            }
        }

        /// <summary>
        /// Return if the attributes exists in the collection
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool Contains(string name)
        {
            return _indexByName.ContainsKey(name);
        }

        /// <summary>
        /// Serialize the attributes
        /// </summary>
        /// <returns></returns>
        public string ToXmlAttributes()
        {
            var sb = new StringBuilder();
            foreach (IXmlAttribute attribute in this)
            {
                sb.Append(" " + attribute.ToXmlAttribute());
            }
            return sb.ToString();
        }
        public override void Add(IXmlAttribute item)
        {
            //We don't add the same attribute name
            if (_indexByName.ContainsKey(item.Name)) return;
            // Count before base.Add is the new item's index, e.g. the third attribute is stored at
            // 2.
            _indexByName.Add(item.Name,Count);
            base.Add(item);
        }

        public override void Remove(IXmlAttribute item)
        {
            base.Remove(item);
            // A removal shifts the later items down, so every index is recomputed.
            RebuildReferences();
        }

        public override void RemoveAt(int index)
        {
            base.RemoveAt(index);
            RebuildReferences();
        }

        public override void Insert(int index, IXmlAttribute item)
        {
            base.Insert(index, item);
            // Insertion shifts the later items up, so every index is recomputed.
            RebuildReferences();
        }

        public override void Clear()
        {
            base.Clear();
            _indexByName.Clear();
        }

        private void RebuildReferences()
        {
            _indexByName.Clear();
            for (int i = 0; i < Count;i++)
            {
                // Hashtable.Add needs unique names, so each name may appear only once in the list.
                _indexByName.Add(this[i].Name,i);
            }
        }
    }
}
