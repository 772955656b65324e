namespace PelnoTro
{
    #region NAMESPACE REFERENCES

    #endregion

    ///<summary>
    /// Helper class for showing a combobox item.
    ///</summary>
    public class DropdownItem
    {
        ///<summary>
        /// Object's constructor.
        ///</summary>
        public DropdownItem(string text, object data = null)
        {
            Text = text;
            // Data stays null for the placeholder rows at index 0, so callers test the selected
            // index before casting Data.
            Data = data;
        }

        ///<summary>
        /// Returns the data item of the combobox.
        ///</summary>
        public object Data { get; private set; }

        ///<summary>
        /// Returns the text of the item.
        ///</summary>
        public string Text { get; set; }

        ///<summary>
        /// Overrides the ToString method to return the text in the item.
        ///</summary>
        ///<returns></returns>
        public override string ToString()
        {
            // ComboBox shows this text for each row, because the DataSource lists here set no
            // DisplayMember.
            return Text;
        }
    }
}
