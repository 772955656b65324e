using System;
using System.Linq;
using System.Runtime.InteropServices;
using VelsaTix.Core;
using VelsaTix.Exceptions;
using VelsaTix.Survey.UserData;

namespace VelsaTix.Survey
{
    /// <summary>
    /// Factory that builds a list of loop levels registered in the Syvonix Vista Control
    /// </summary>
    public static class LoopLevelFactory
    {
        #region Constants

        /// <summary>
        /// Level id required for the loop in rows
        /// </summary>
        public const int LoopInRows = -11;
        /// <summary>
        /// Level id required for the loop in columns
        /// </summary>
        public const int LoopInColumns = -12;
        /// <summary>
        /// Level id of the interview data entity
        /// </summary>
        public const int InterviewLevelId = 0;
        /// <summary>
        /// Name used to group all the loop levels for Java Script purpose
        /// </summary>
        public const string InternalEntityName = "level";

        #endregion Constants

        #region Static methods

        /// <summary>
        /// Retrieves the loop level collection for this survey.
        /// Build it with the special loop levels for the Loop in rows and for the Loop in columns
        /// plus the actual loop levels of this survey.
        /// </summary>
        /// <returns>The new source collection</returns>
        public static ILoopLevelCollection GetCollection(IContext context)
        {
            // Builds the collection at once: defaults first, then the survey's levels, filtered
            // when the page is reached through a shared link.
            return new LoopLevelCollection(context);
        }

        public static ILoopLevelCollection GetEmptyCollection(IContext context)
        {
            // Same setup of survey and language ids but no levels are added, so the caller fills
            // it.
            return new LoopLevelCollection(context, false);
        }

        /// <summary>
        /// Creates a new level from the key-value pair returned by the Syvonix Vista Ctrl
        /// </summary>
        /// <requires>id is a positive integer</requires>
        /// <param name="context">Context of the current page</param>
        /// <param name="id">Number of the level</param>
        /// <param name="caption">Displayed name of the level</param>
        /// <returns>The new source</returns>
        public static ILoopLevel GetLevel(IContext context, int id, string caption)
        {
            return new LoopLevel(context, id, caption);
        }

        #endregion Static methods

        #region Internal classes

        /// <summary>
        /// Class used to fill a collection of levels used in the loops
        /// </summary>
        [ComVisible(false)]
        private class LoopLevelCollection : BasicListBase<ILoopLevel>, ILoopLevelCollection
        {
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            #region Attributes

            private readonly IContext _context;

            #endregion Attributes

            #region Constructors

            public LoopLevelCollection(IContext context, bool load = true)
            {
                _context = context;
                // Without a survey or control the collection stays empty and SurveyId and
                // LanguageId keep their default of zero.
                if (context == null || context.Survey == null || context.SyvonixVistaCtrl == null)
                    return;
                
                SurveyId = context.Survey.Id;
                LanguageId = context.SyvonixVistaCtrl.LanguageId;

                // Ids are set before this return so an empty collection still carries the survey
                // and language.
                if (!load)
                    return;

                // Shared-link access may only see the levels its link allows, so it takes the
                // filtering path.
                if (_context.Authentication == AuthenticationType.PortfolioLink)
                {
                    LoadCollectionForPortfolioLink();
                }
                else
                {
                    LoadCollection();
                }
            }

            #endregion Constructors

            #region Private members

            private void LoadCollection()
            {
                //Add the levels that are needed for the loop in Rows and Columns
                AddDefaults();
                
                var levelsList = GetLevelList();
                if (levelsList == null)
                    return;
                
                //The first item of the returned array is empty
                //The array is sorted by its key
                //We browse the array level to read each level's caption
                //Level 0 is the Intervie Data so we skip it
                for (int ii = 1; ii < levelsList.Length; ii++)
                {
                    // The array index is used as the level id, so level 1 is element 1; this holds
                    // only while the array stays sorted by key with no gaps.
                    Add(new LoopLevel(_context, ii, (string)levelsList[ii]));
                }
            }

            private void LoadCollectionForPortfolioLink()
            {
                //Add the levels that are needed for the loop in Rows and Columns
                AddDefaults(true);

                var levelsList = GetLevelList();
                if (levelsList == null || _context.PortfolioLink == null)
                    return;
                
                //The first item of the returned array is empty
                //The array is sorted by its key
                //We browse the array level to read each level's caption
                //Level 0 is the Intervie Data so we skip it
                bool denyByVisibility = _context.PortfolioLink.LevelEntity.Visibility == ePortfolioLinkEntityVisibility.SpecifiedOrProfiles;
                
                // Starts at 1 because element 0 is the interview level, already added by
                // AddDefaults with id 0.
                for (int ii = 1; ii < levelsList.Length; ii++)
                {
                    // Only SpecifiedOrProfiles restricts levels; any other visibility lets every
                    // level through.
                    if (denyByVisibility && !_context.PortfolioLink.LevelEntity.AllowedIds.Contains(ii))
                        continue;

                    Add(new LoopLevel(_context, ii, (string)levelsList[ii]));
                }
            }

            private void AddDefaults(bool checkPortfolioLink = false)
            {
                // Clearing first keeps defaults from being added twice when loading runs again.
                Clear();

                string interviewName = "";
                string loopInRowName = "";
                string loopInColumnName = "";
                if (_context != null && _context.Translation != null)
                {
                    loopInRowName = _context.Translation["txtLoopInRow"];
                    loopInColumnName = _context.Translation["txtLoopInColumn"];
                    interviewName = _context.Translation["txtLoopLevelDefault"];
                }
                // Falls back to fixed captions when no translation exists or it is blank, so
                // defaults never show an empty name.
                if (String.IsNullOrWhiteSpace(loopInRowName))
                    loopInRowName = "{Row level}";
                if (String.IsNullOrWhiteSpace(loopInColumnName))
                    loopInColumnName = "{Column level}";
                if (String.IsNullOrWhiteSpace(interviewName))
                    interviewName = "Interviews";

                bool isRowsDenied = false;
                bool isColumnsDenied = false;
                bool isInterviewsDenied = false;
                if (checkPortfolioLink)
                {
                    if(_context == null || _context.PortfolioLink == null)
                    {
                        // With no shared-link data nothing is added at all, not even the defaults,
                        // so such a request sees no levels.
                        return;
                    }
                    var denyByVisibility = _context.PortfolioLink.LevelEntity.Visibility == ePortfolioLinkEntityVisibility.SpecifiedOrProfiles;
                    // The special levels are checked by their own ids, -11 and -12 for rows and
                    // columns and 0 for interviews, in the same allowed list as survey levels.
                    isRowsDenied = denyByVisibility && !_context.PortfolioLink.LevelEntity.AllowedIds.Contains(LoopLevelFactory.LoopInRows);
                    isColumnsDenied = denyByVisibility && !_context.PortfolioLink.LevelEntity.AllowedIds.Contains(LoopLevelFactory.LoopInColumns);
                    isInterviewsDenied = denyByVisibility && !_context.PortfolioLink.LevelEntity.AllowedIds.Contains(LoopLevelFactory.InterviewLevelId);
                }

                // Order of adding sets the order of the JSON output: rows, columns, interviews,
                // then survey levels.
                if (!isRowsDenied)
                {
                    Add(new LoopLevel(_context, LoopLevelFactory.LoopInRows, loopInRowName));
                }
                if(!isColumnsDenied)
                {
                    Add(new LoopLevel(_context, LoopLevelFactory.LoopInColumns, loopInColumnName));
                }
                if (!isInterviewsDenied)
                {
                    Add(new LoopLevel(_context, LoopLevelFactory.InterviewLevelId, interviewName));
                }
            }

            /// <summary>
            /// Gets the list of levels from the Syvonix Vista Control.
            /// </summary>
            /// <remarks>The first entry has always the id 0 and an empty value,</remarks>
            /// <returns>The list of levels</returns>
            private object[] GetLevelList()
            {
                if (_context == null || _context.SyvonixVistaCtrl == null)
                {
                    // The failure is kept in LastException instead of thrown, and the caller gets
                    // only the defaults.
                    LastException = new IncompleteContextException("Could not load the loop levels");
                    return null;
                }

                object obj, values, count;
                _context.SyvonixVistaCtrl.GetLevelList(out obj, out values, out count);

                // A null first or second output means the control returned no levels; the count
                // output is not used.
                if (obj == null || values == null)
                    return null;

                // Throws InvalidCastException if the control returns values that are not an object
                // array.
                return (object[])values;
            }
            #endregion Private members

            #region ILoopLevelCollection Members

            public int SurveyId { get; set; }

            public int LanguageId { get; set; }

            /// <summary>
            /// Hides the base LastException, so code holding the base type will not see failures
            /// stored here.
            /// </summary>
            public new Exception LastException { get; private set; }

            #endregion ILoopLevelCollection Members

            #region IJSONTransformable Members

            public string ToJSON()
            {
                var json = new JSONBuilder();
                // Level objects are appended one after another in collection order.
                foreach (var level in this)
                {
                    json.Append(level.ToJSON());
                }

                return json.ToString();
            }

            #endregion IJSONTransformable Members
        }

        /// <summary>
        /// Class that defines a loop level
        /// </summary>
        class LoopLevel : ILoopLevel
        {
            #region Attributes

            private readonly IContext _context;

            #endregion Attributes
            #region Constructors

            /// <summary>
            /// Default constructor
            /// </summary>
            /// <requires>id is a positive integer</requires>
            /// <param name="context">Context of the current page</param>
            /// <param name="id">Level's id</param>
            /// <param name="caption">Level's caption</param>
            public LoopLevel(IContext context, int id, string caption)
            {
                _context = context;
                Id = id;
                Caption = caption;
            }

            #endregion Constructors

            #region ILoopLevel Members

            /// <summary>
            /// Number of the loop level in the Survey environment
            /// </summary>
            public int Id { get; private set; }

            /// <summary>
            /// Displayed caption of the level. It is also know as "Level name'
            /// </summary>
            public string Caption { get; private set; }

            #endregion

            #region IJSONTransformable Members

            /// <summary>
            /// Transforms itself in a JSON formatted string
            /// </summary>
            /// <returns>The level as a JSON object</returns>
            public string ToJSON()
            {
                var json = new JSONBuilder();
                
                //Append the opening level object
                json.OpenObject();
                
                // Id is written as a number; the double cast matches the builder's numeric
                // overload.
                json.Append("id", (double)Id);
                // The caption is cleaned only for display; the md5 uses the raw caption.
                json.Append("name", _context != null ? _context.CleanCaption(Caption) : Caption);

                // Shared-link responses leave out the md5 field, and so does a level with no
                // context.
                if (_context != null && _context.Authentication != AuthenticationType.PortfolioLink)
                {
                    json.Append("md5", GetMd5());
                }
                //Append the closing level object
                json.CloseObject();

                return json.ToString();
            }

            /// <summary>
            /// Hash of the invariant id text followed by the raw caption, so level -11 with caption
            /// "A" hashes "-11A"; any caption change alters it.
            /// </summary>
            public string GetMd5()
            {
                var encryptor = new Security.Cryptography.CryptographyEngine(Security.Cryptography.CryptographyEngine.AlgorithmType.Md5);
                return encryptor.Encrypt(Id.ToString(System.Globalization.CultureInfo.InvariantCulture) + Caption);
            }

            #endregion IJSONTransformable Members
        }
        #endregion Internal classes
    }
}
