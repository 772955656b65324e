/*
 * Exception for a composite with no object type; the message names the table taken from its
 * SchemaEntity.
 */
using System;
using VelsaTix.DataAccessLayer;

namespace VelsaTix.Exceptions
{
    public class NoObjectTypeException : Exception
    {
        public NoObjectTypeException(DbObjectComposite dbObjectComposite) : base(String.Format("Object type not specified for object associated with the `{0}` table", dbObjectComposite.SchemaEntity.TableName))
        {
        }
    }
}
