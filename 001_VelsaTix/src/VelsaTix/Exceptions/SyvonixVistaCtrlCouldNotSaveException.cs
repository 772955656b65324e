/*
 * SyvonixVistaCtrl error for a failed save, naming the object by Name and friendly type name
 * before the error code text.
 */
using VelsaTix.DataAccessLayer;


namespace VelsaTix.Exceptions
{
    public class SyvonixVistaCtrlCouldNotSaveException : SyvonixVistaCtrlException
    {
        public SyvonixVistaCtrlCouldNotSaveException(IDbObject dbObject, int errorCode)
            : base(errorCode, string.Format("Could not save the `{0}` {1} using SyvonixVistaCtrl", dbObject.Name, dbObject.FriendlyTypeName))
        {
        }
    }
}
