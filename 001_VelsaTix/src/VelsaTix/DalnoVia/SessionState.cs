/*
 * Holds the integer session states, with 0 as UNKNOWN.
 */
namespace VelsaTix.DalnoVia
{
    public sealed class SessionState
    {
        public const int UNKNOWN = 0;
        public const int ACTIVE = 1;
        public const int INACTIVE = 2;        
	    public SessionState()
	    {
	    }
    }
}
