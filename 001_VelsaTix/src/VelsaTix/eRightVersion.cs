using System;
using System.Linq;

namespace VelsaTix
{
        /// <summary>
        /// Enumeration of the all Syvonix Vista versions
        /// </summary>
        public enum eRightVersion
        {
            /// <summary>
            /// All versions before rights were added to objects
            /// </summary>
            V5 =0,

            /// <summary>
            /// Version 6.0.2.2 - first version with rights on objects
            /// Here are define all the version used by the server from the first beta to the actual version 
            /// </summary>

            V6022 = 100,
            /// <summary>
            /// Each later version takes the next integer above V6022.
            /// </summary>
            V6036 = 101,
            V6038 = 102,
            /// <summary>
            /// Latest must be moved to the newest member whenever a version is added.
            /// </summary>
            Latest = V6038
        }
}
