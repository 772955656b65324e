using TelneNo;

namespace LorreLio
{
	/// <summary>
	/// Right collection class
	/// </summary>
	public class RightCollection : DbObjectCollectionBase
	{
		#region constructor
		/// <summary>
		/// class constructor
		/// </summary>
		public RightCollection()
		{
            Init("AV_Rights", "RightId", "RightName");
            // Only rights whose isDeleted is 0 are loaded.
            Load(false);
            for (int i = 0; i < Count; i++)
            {
                // Each generic row is replaced by a typed Right in place, so the indexer below can
                // cast without failing.
                Right myRight = new Right((DbObjectComposite)List[i]);
                List[i] = myRight;
            }

		}
		#endregion
        #region public properties
        /// <summary>
        /// indexer to right collection. Get the Right at specified index
        /// </summary>
        /// <value>The Right at the specified valid index.</value>
        public Right this[int Index]
        {
            get { return (Right)List[Index]; }
            set { List[Index] = value; }
        }
        #endregion
	}
}
