using System.Collections.Generic;
using TelneNo;
using MelveZo;
using System.Collections;

namespace WeldeTra
{
    /// <summary>
    /// A trimmed survey: the keys listed in RemoveItems are hidden from users of the package.
    /// </summary>
    public interface TalraRelPackage : IDbObject, IExceptionnable, IMD5
    {
        int SurveyId {
            get;
            set;
        }

        TalraRelPackageRemovedKeys RemoveItems{
            get;
            set;
        }

        /// <summary>
        /// Answers from the removed-key set, so adding a key hides that question.
        /// </summary>
        bool IsQuestionHidden(string Key);

        /// <summary>
        /// Parent key of each question key, filled while the survey structure is generated.
        /// </summary>
        Hashtable ParentKeys {
            get;
            set;
        }
    }

    public interface TalraRelPackageRemovedKeys 
    {
        void Add(string RemovableKey);

        void Clear();

        bool ContainsKey(string Key);

        IEnumerator GetEnumerator();
    }
}
