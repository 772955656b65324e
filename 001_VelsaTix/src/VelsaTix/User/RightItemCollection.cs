using System;
using HashList = MelveZo.HashList;
using VelsaTix.Core;
using System.Xml;

namespace VelsaTix.User
{
    /// <summary>
    /// A class to manage a collection of <see cref="RightItem">right item</see>
    /// </summary>
    public class RightItemCollection
    {
        private HashList m_Items = null;
        //Constructor
        #region Constructors
        public RightItemCollection()
        {
            m_Items = new HashList();
        }

        public RightItemCollection(XmlNode XmlItems)
        {
            
            m_Items = new HashList();

            for (int i = 0; i < XmlItems.ChildNodes.Count; i++)
            {
                // Each child node becomes one item; a repeated name replaces the earlier item, as
                // Add does.
                Add(new RightItem(XmlItems.ChildNodes[i]));
            }
        }

        #endregion

        //Properties
        #region Properties

        public RightItem this[int Index]
        {
            get
            {
                return (RightItem)m_Items[Index];
            }
            set
            {
                m_Items[Index] = value;
            }
        }

        public RightItem this[string Name]
        {
            get
            {
                // Returns null for an unknown name rather than throwing.
                return (RightItem)m_Items[Name];
            }
            set
            {
                m_Items[Name] = value;
            }
        }

        /// <summary>
        /// Look for a rightItem with a specified key
        /// </summary>
        /// <param name="Name">The key of the RightItem</param>
        /// <returns>true if found, false otherwise</returns>
        public bool Contains(string Name)
        {
            return m_Items.ContainsKey(Name);
        }

        public int Count
        {
            get
            {
                return m_Items.Count;
            }
        }
        #endregion

        //Method
        #region Methods
        
        /// <summary>
        /// Add an item to the collection
        /// </summary>
        /// <param name="Item">An <see cref="RightItem"/></param>
        public void Add(RightItem Item)
        {
            // Adding a name that already exists replaces that item, so the collection never holds
            // two items with the same name.
            if (!m_Items.ContainsKey(Item.Name))
            {
                m_Items.Add(Item.Name,Item);
                return;
            }

            m_Items[Item.Name] = Item;
        }

        /// <summary>
        /// Remove an item from the collection
        /// </summary>
        /// <param name="Index">The RightItem index</param>
        public void RemoveAt(int Index)
        {
            m_Items.RemoveAt(Index);
        }

        /// <summary>
        /// Remove an item from the collection
        /// </summary>
        /// <param name="ItemName">The RightItem name</param>
        public void Remove(string ItemName)
        {
            m_Items.Remove(ItemName);
        }

        /// <summary>
        /// xml prhasing of the rights
        /// </summary>
        /// <returns>XML string containing all the right items.</returns>
        public string ToXml()
        {
           
            string strXml=string.Empty;

            for (int i = 0; i < Count; i++)
            {
                // Items are written in the same index order as they were added.
                strXml += this[i].ToXml();
            }
        
            return strXml;
        }

        #endregion
    }
}
