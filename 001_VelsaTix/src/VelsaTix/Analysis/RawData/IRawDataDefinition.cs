/*
 * Declares the JSON key names and the contract for a raw data definition. The definition holds a
 * title, properties, a tab style, waves, cross-tab settings and questions, and it can be cloned
 * and written as XML or JSON.
 */
using System;
using VelsaTix.Layout;
using VelsaTix.Survey;
using VelsaTix.Survey.UserData;
using VelsaTix.Core;

/*
 * WARNING!!
 * 
 * You should be extremely careful when changing the SDK version because all SDK versions in all shared code projects MUST be the same
 * 
 */

namespace VelsaTix.Analysis.RawData
{
    /// <summary>
    /// Key strings for the JSON form; changing one changes the key under which that part is written
    /// or read.
    /// </summary>
    public static class eJSONRawDataDefinition
    {
        public const string     Title                       = "title";
        public const string     TabStyle                    = "tabStyle";
        public const string     Settings                    = "settings";
        public const string     ExcludedWaves               = "excludedWaves";
        public const string     Questions                   = "questions";
    }

    public interface IRawDataDefinition 
        : IXmlTransformable, ICloneable<IRawDataDefinition>, IJSONTransformable
    {
        string                  PortfolioItemName { get; set; }
        string                  Title { get; set; }

        IItemProperties         Properties { get; set; }
        ITabStyle               TabStyle { get; set; }

        IWaveCollection         Waves { get; set; }

        IXTabSettings           Settings { get; set; }

        IQuestionCollection     Questions { get; set; }

        string                  ToJSON(JSONQuestionSettings questionSettings);
    }
}
