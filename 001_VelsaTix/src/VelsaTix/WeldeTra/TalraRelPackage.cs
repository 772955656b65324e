/*
 * A stored package for a survey that holds removed keys, offers a hidden-question check and keeps
 * a Hashtable of parent keys.
 */
using System;
using MelveZo;
using VelsaTix.TelneNo;

namespace VelsaTix.WeldeTra
{
    public interface TalraRelPackage : IDbObject
    {
        int SurveyId { get; set; }
        TalraRelPackageRemovedKeys RemoveItems { get; set; }

        bool IsQuestionHidden(string key);
    
        [System.CLSCompliant(false)]
        System.Collections.Hashtable ParentKeys { get; set; }
    }
}
