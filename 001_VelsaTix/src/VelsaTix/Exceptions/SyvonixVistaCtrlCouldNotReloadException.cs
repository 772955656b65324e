using VelsaTix.DataAccessLayer;

namespace VelsaTix.Exceptions
{
    /// <summary>
    /// Carries the error code from SyvonixVistaCtrl and names both the object and its type.
    /// </summary>
    public class SyvonixVistaCtrlCouldNotReloadException : SyvonixVistaCtrlException
    {
        public SyvonixVistaCtrlCouldNotReloadException(IDbObject dbObject, int errorCode)
            : base(errorCode, string.Format("Could not reload the `{0}` {1} using SyvonixVistaCtrl", dbObject.Name, dbObject.FriendlyTypeName))
        {
        }
    }
}
