/*
 * Loads the rights records and replaces each raw DbObjectComposite in the list with a Right
 * wrapping it. The indexer can then hand back Right objects by position, and without the swap its
 * cast to Right would fail.
 */
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using VelsaTix.DataAccessLayer.Schemas;
using VelsaTix.Exceptions;

namespace VelsaTix.User
{
    public class RightCollection : DbObjectCollectionBase
    {
        #region Constructors
        public RightCollection(IContext context) : base(context, Table.Rights)
        {
            Load(false);
            for (int i = 0; i < Count; i++)
            {
                Right item = new Right(context, (DbObjectComposite)List[i]);
                
                List[i] = item;
            }
        }
        #endregion

        // Allow kind of tabular index access
        #region Properties
        public Right this[int index]
        {
            get
            {
                return (Right)List[index];
            }
            set
            {
                List[index] = value;
            }
        }
        #endregion
    }
}
