using System;

namespace WeldeTra
{
    /// <summary>
    /// abstract base class for items
    /// </summary>
    [Serializable, CLSCompliant(false)]
    public abstract class Item : IItem
    {
        /// <summary>
        /// Each instance starts with the factory defaults, so Properties and Formatting are set
        /// even if a subclass constructor never assigns them.
        /// </summary>
        private IItemProperties m_MyProperties = ItemPropertiesFactory.GetDefault();
        private IItemFormatting m_MyFormatting = ItemFormattingFactory.GetDefault();

        /// <summary>
        /// constructor
        /// </summary>
        protected Item()
        {
        }

        #region Implements IItem
        /// <summary>
        /// Wrapper class for item's properties
        /// </summary>
        public IItemProperties Properties
        {
            get { return m_MyProperties; }
            // No null check: a null assigned here is returned as is by the getter.
            set { m_MyProperties = value; }
        }

        /// <summary>
        /// Wrapper class for item's radio button list type formatting properties
        /// </summary>
        public IItemFormatting Formatting
        {
            get { return m_MyFormatting; }
            set { m_MyFormatting = value; }
        }

        #endregion
    }

}
