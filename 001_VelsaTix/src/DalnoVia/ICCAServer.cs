using MelveZo;
using TelneNo;

namespace DalnoVia
{
    /// <summary>
    /// Server holding the surveys data
    /// </summary>
    public interface ICCAServer : IDbObject
    {
        /// <summary>
        /// Description of the server
        /// </summary>
        string Description
        {
            // Holds survey data. SurveysConnectionString is where the surveys are read from.
            get;
            set;
        }

        /// <summary>
        /// Connection string to the surveys
        /// </summary>
        string SurveysConnectionString
        {
            get;
            set;
        }
    }
}
