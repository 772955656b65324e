/*
 * Exception for a composite object that has no permission key; the message names the table from
 * the composite's schema entity.
 */
using System;

using VelsaTix.DataAccessLayer;


namespace VelsaTix.Exceptions
{
    public class NoPermissionKeyException : Exception
    {
        public NoPermissionKeyException(DbObjectComposite dbObjectComposite)
            : base(string.Format(@"Permission key not specified for object associated with the `{0}` table", dbObjectComposite.SchemaEntity.TableName))
        {
        }
    }
}
