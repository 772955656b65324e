/*
 * Builds the crosstab and raw-data definitions for an embed request. It starts either from a saved
 * portfolio item or from a factory default, then lets values from `_request` change parts of it.
 * On the portfolio-link path the link's defaults are applied first. Request values then override
 * them only when the matching link entity allows the id. Question lists come from saved profiles
 * or from JSON items, which are either shortcut strings or hashtables; `JSONItemToQuestion` turns
 * these into questions and applies response filters and an optional total response. Failures call
 * `SetException` with a message key and return null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using VelsaTix.Analysis.RawData;
using VelsaTix.Analysis.XTab;
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using VelsaTix.DataAccessLayer.Schemas;
using VelsaTix.Layout;
using VelsaTix.Survey;
using VelsaTix.Survey.UserData;

namespace BrivaRix.Models
{
    public partial class XTabAjaxEmbed : IExceptionnable
    {
        /// <summary>
        /// Used when the request is authenticated through a portfolio link. Link defaults for
        /// sub-population and waves are applied first, then request parameters may add or replace
        /// values, but only within what the link entity allows. It returns null with no exception
        /// set here when no portfolio item is found, and with an exception when the item is not a
        /// crosstab or has no definition.
        /// </summary>
        private IXTabDefinition GetXTabDefinitionPortfolioLink()
        {
            var item = GetPortfolioItemUsingPortfolioLink();
            if (item == null)
                return null;

            // Only crosstab items are accepted here; raw-data items go through
            // `GetRawDataDefinitionPortfolioLink` instead.
            if (item.Type != ePortfolioItemType.CrossTab)
            {
                SetException("error.cannotCreateCrossTabDef");
                return null;
            }

            var def = item.Definition;
            if (def == null)
            {
                SetException("error.cannotCreateCrossTabDef");
                return null;
            }

            // The link supplies both the default values and the `IsAllowed` checks used for every
            // override below.
            var portfolioLink = _context.PortfolioLink;

            // Sub-population

            if (portfolioLink.SubPopulationEntity.DefaultId != -9999)
            {
                // The link's default sub-population is added first, and only when its `DefaultId`
                // differs from -9999. Ids from the request are later passed to the same
                // `AddSubPopulation` call after this one.
                def.Properties.AddSubPopulation(portfolioLink.SubPopulationEntity.DefaultId);
            }

            // Waves (CATI only)

            if (_context.Survey != null &&
                _context.Survey.DataSource.Type == eDataSourceType.WAVE &&
                portfolioLink.WavesEntity.DefaultIds.Count > 0)
            {
                // The definition's wave collection is replaced by the full collection from the
                // factory, and each wave is selected only if the link lists it. For example, with
                // `DefaultIds` {2,5} and waves 1 to 5, only waves 2 and 5 end up selected.
                def.Waves = WaveFactory.GetCollection(_context);
                foreach (IWave wave in def.Waves)
                {
                    wave.IsSelected = portfolioLink.WavesEntity.DefaultIds.Contains(wave.Id);
                }
            }

            // User can overwrite some params

            // Sub-population

            if (_request.Contains(ParamSubPopulation))
            {
                // Single or array

                ArrayList subPopulation = new ArrayList();
                // The parameter may arrive as one value or as an array, so both forms are put into
                // one `ArrayList` before the loop.
                if (_request.IsArray(ParamSubPopulation))
                {
                    subPopulation = (ArrayList)_request[ParamSubPopulation];
                }
                else
                {
                    subPopulation.Add(_request[ParamSubPopulation]);
                }

                if (subPopulation.Count > 0)
                {
                    foreach (object subPopulationItem in subPopulation)
                    {
                        string item2 = subPopulationItem.ToString();
                        // Unique ID

                        if (!string.IsNullOrEmpty(item2))
                        {
                            // The value is resolved to a sub-population id; 0 is treated as not
                            // found. A found id is added only if the link entity allows it.
                            var id = GetId(Table.SubPopulations, item2);
                            if (id != 0)
                            {
                                if (portfolioLink.SubPopulationEntity.IsAllowed(id))
                                {
                                    def.Properties.AddSubPopulation(id);
                                }
                            }
                        }

                        // In Single selection mode the loop stops after the first element, whether
                        // or not that element was added. For example, ["unknown","12"] adds
                        // nothing, because "12" is never reached.
                        if (portfolioLink.SubPopulationEntity.SelectionMode == ePortfolioLinkEntitySelectionMode.Single
                        )
                        {
                            break;
                        }
                    }
                }
            }

            // Level (Loop only)

            if (_request.Contains(ParamLevel))
            {
                // A level can be given by its numeric id, written in invariant culture, or by its
                // caption. The first level in the collection that matches either one wins.
                string levelIdOrCaption = _request[ParamLevel].ToString();

                // Find level
                var levels = LoopLevelFactory.GetCollection(_context);
                ILoopLevel theLevel = null;
                foreach (ILoopLevel level in levels)
                {
                    if (level.Id.ToString(CultureInfo.InvariantCulture) != levelIdOrCaption &&
                        level.Caption != levelIdOrCaption)
                        continue;

                    theLevel = level;
                    break;
                }

                // An unknown or disallowed level is ignored, and `LevelId` keeps whatever the
                // portfolio definition already held.
                if (theLevel != null && portfolioLink.LevelEntity.IsAllowed(theLevel.Id))
                {
                    def.Properties.LevelId = theLevel.Id;
                }
            }

            // Waves (CATI only)

            if (_context.Survey != null &&
                _context.Survey.DataSource.Type == eDataSourceType.WAVE &&
                _request.Contains(ParamWaves) && _request.IsArray(ParamWaves))
            {
                // Entries that are not numbers, and ids that are not in `def.Waves`, are skipped.
                // `def.Waves` is either the collection set by the defaults block above or the one
                // stored in the portfolio definition.
                var arWaves = (ArrayList)_request[ParamWaves];
                var waveIds = new List<int>();
                for (var i = 0; i < arWaves.Count; i++)
                {
                    if (!IsNumber(arWaves[i]))
                        continue;

                    var waveId = Convert.ToInt32(arWaves[i]);
                    if (!def.Waves.Contains(waveId))
                        continue;

                    waveIds.Add(waveId);
                }

                // The selection is replaced only when at least one requested id is valid;
                // otherwise the earlier selection stays. For example, a request of [3,"a",99]
                // against waves 1 to 4 gives waveIds [3], so only wave 3 is selected.
                if (waveIds.Count > 0)
                {
                    foreach (IWave wave in def.Waves)
                    {
                        wave.IsSelected = waveIds.Contains(wave.Id);
                    }
                }
            }

            // Profile of questions in row

            var rowsQuestions = GetXTabQuestions(ParamRows, ParamProfileRows, portfolioLink.ProfileRowsEntity);
            // Each dimension is replaced only when the request produced a non-empty question
            // collection; otherwise the layout saved in the portfolio item is kept. The same rule
            // applies to columns and edges below.
            if (rowsQuestions != null && rowsQuestions.Count > 0)
            {
                def.QuestionsInRow = rowsQuestions;
            }

            // Profile of questions in column

            var colsQuestions = GetXTabQuestions(ParamColumns, ParamProfileColumns, portfolioLink.ProfileColumnsEntity);
            if (colsQuestions != null && colsQuestions.Count > 0)
            {
                def.QuestionsInColumn = colsQuestions;
            }

            // Profile of questions in edge

            var edgeQuestions = GetXTabQuestions(ParamEdges, ParamProfileEdges, portfolioLink.ProfileEdgesEntity);
            if (edgeQuestions != null && edgeQuestions.Count > 0)
            {
                def.QuestionsInEdge = edgeQuestions;
            }

            return def;
        }

        /// <summary>
        /// Returns a bare JSON member, "stylesheet": followed by the style JSON, with no
        /// surrounding braces so the caller can place it inside a larger object. It returns an
        /// empty string when the definition is null.
        /// </summary>
        private static string GetRawAdditionalParameters(IRawDataDefinition definition)
        {
            var parameters = string.Empty;

            // Style
            if (definition != null)
            {
                parameters = "\"stylesheet\":" + BuildJSONStylesheet(definition.TabStyle);
            }

            return parameters;
        }
        /// <summary>
        /// For the non-link path, starts from the portfolio item's raw-data definition, or from the
        /// factory default when there is none. It then applies the request overrides in order, each
        /// only when its helper returns a value.
        /// </summary>
        private IRawDataDefinition GetRawDataDefinition()
        {
            if (_context.Authentication == AuthenticationType.PortfolioLink)
                return GetRawDataDefinitionPortfolioLink();

            // Portfolio

            var item = GetXTabPortfolio();
            IRawDataDefinition def = null;
            if (item != null)
            {
                def = item.RawDataDefinition;
            }

            if (def == null)
            {
                // Default definition
                def = RawDataFactory.GetDefinition(_context);
            }

            // Profile

            var questions = GetProfile(ParamProfile, ParamQuestions);
            if (questions != null && questions.Count > 0)
            {
                def.Questions = questions;
            }

            // This check comes after the profile override, so request questions can fill a
            // definition that had none. When it fails, null is returned before style, settings or
            // filters are applied.
            if (def.Questions == null || def.Questions.Count == 0)
            {
                SetException("error.noQuestionsDefined");
                return null;
            }

            // Style-sheet

            var tabStyle = GetTabStyle();
            if (tabStyle != null)
            {
                def.TabStyle = tabStyle;
            }

            // Settings

            var settings = GetXTabSettings();
            if (settings != null)
            {
                def.Settings = settings;
            }

            // Sub-population

            var subpop = GetXTabSubPopulation();
            if (subpop != null)
            {
                // Only the single sub-population returned by `GetXTabSubPopulation` is added, by
                // its id.
                def.Properties.AddSubPopulation(subpop.Id);
            }

            // Waves

            var waves = GetXTabWaves();
            if (waves != null)
            {
                def.Waves = waves;
            }

            // Level

            var level = GetLevel();
            if (level != null)
            {
                def.Properties.LevelId = level.Id;
            }

            // Title

            var title = GetXTabTitle();
            // An empty title from the request keeps the definition's existing title.
            if (title != string.Empty)
            {
                def.Title = title;
            }
            return def;
        }

        /// <summary>
        /// Raw-data counterpart of `GetXTabDefinitionPortfolioLink`, with the same item checks,
        /// sub-population handling and wave handling. It has no level step and no row, column or
        /// edge question overrides.
        /// </summary>
        private IRawDataDefinition GetRawDataDefinitionPortfolioLink()
        {
            var item = GetPortfolioItemUsingPortfolioLink();
            if (item == null)
                return null;

            // A portfolio link pointing at a crosstab or any other item type is rejected with the
            // raw-data error key.
            if (item.Type != ePortfolioItemType.RawData)
            {
                SetException("error.cannotCreateRawDataDef");
                return null;
            }

            var def = item.RawDataDefinition;
            if (def == null)
            {
                SetException("error.cannotCreateRawDataDef");
                return null;
            }

            var portfolioLink = _context.PortfolioLink;

            // Sub-population

            if (portfolioLink.SubPopulationEntity.DefaultId != -9999)
            {
                def.Properties.AddSubPopulation(portfolioLink.SubPopulationEntity.DefaultId);
            }

            // Waves (CATI only)

            if (_context.Survey != null &&
                _context.Survey.DataSource.Type == eDataSourceType.WAVE &&
                portfolioLink.WavesEntity.DefaultIds.Count > 0)
            {
                def.Waves = WaveFactory.GetCollection(_context);
                foreach (IWave wave in def.Waves)
                {
                    wave.IsSelected = portfolioLink.WavesEntity.DefaultIds.Contains(wave.Id);
                }
            }

            // User can overwrite some params

            // Sub-population

            if (_request.Contains(ParamSubPopulation))
            {
                // Single or array

                ArrayList subPopulation = new ArrayList();
                if (_request.IsArray(ParamSubPopulation))
                {
                    subPopulation = (ArrayList)_request[ParamSubPopulation];
                }
                else
                {
                    subPopulation.Add(_request[ParamSubPopulation]);
                }

                if (subPopulation.Count > 0)
                {
                    foreach (object subPopulationItem in subPopulation)
                    {
                        string item2 = subPopulationItem.ToString();
                        // Unique ID

                        if (!string.IsNullOrEmpty(item2))
                        {
                            var id = GetId(Table.SubPopulations, item2);
                            if (id != 0)
                            {
                                if (portfolioLink.SubPopulationEntity.IsAllowed(id))
                                {
                                    def.Properties.AddSubPopulation(id);
                                }
                            }
                        }

                        if (portfolioLink.SubPopulationEntity.SelectionMode == ePortfolioLinkEntitySelectionMode.Single
                        )
                        {
                            break;
                        }
                    }
                }
            }

            // Register waves selected

            if (_context.Survey != null &&
                _context.Survey.DataSource.Type == eDataSourceType.WAVE &&
                _request.Contains(ParamWaves) && _request.IsArray(ParamWaves))
            {
                var arWaves = (ArrayList)_request[ParamWaves];
                var waveIds = new List<int>();
                for (var i = 0; i < arWaves.Count; i++)
                {
                    if (!IsNumber(arWaves[i]))
                        continue;

                    var waveId = Convert.ToInt32(arWaves[i]);
                    if (!def.Waves.Contains(waveId))
                        continue;

                    waveIds.Add(waveId);
                }

                if (waveIds.Count > 0)
                {
                    foreach (IWave wave in def.Waves)
                    {
                        wave.IsSelected = waveIds.Contains(wave.Id);
                    }
                }
            }

            return def;
        }
        
        /// <summary>
        /// Chooses how a dimension may be overridden, based on the entity's visibility.
        /// AllOrQuestions takes individual questions from the dimension parameter, and
        /// SpecifiedOrProfiles takes a whole allowed profile from the profile parameter. Any other
        /// visibility returns null, which leaves the definition's dimension unchanged.
        /// </summary>
        private IQuestionCollection GetXTabQuestions(string dimensionParam, string profileParam, IPortfolioLinkEntityBase entity)
        {
            switch (entity.Visibility)
            {
                case ePortfolioLinkEntityVisibility.AllOrQuestions:
                    return GetXTabQuestionsPortfolioLink(dimensionParam, entity);

                case ePortfolioLinkEntityVisibility.SpecifiedOrProfiles:
                    return GetXTabProfileQuestionPortfolioLink(profileParam, entity);
            }

            return null;
        }
        /// <summary>
        /// Reads an array of hashtables, each naming a question by id or shortcut with an optional
        /// position index. The guard repeats the visibility test, so this method returns null if it
        /// is called for an entity with another visibility. It also returns null when the request
        /// value is not an array or the entity allows no ids.
        /// </summary>
        private IQuestionCollection GetXTabQuestionsPortfolioLink(string dimensionParam, IPortfolioLinkEntityBase entity)
        {
            if (entity.Visibility != ePortfolioLinkEntityVisibility.AllOrQuestions ||
                !_request.Contains(dimensionParam) || !_request.IsArray(dimensionParam) ||
                entity.AllowedIds.Count == 0)
            {
                return null;
            }

            var arList = (ArrayList)_request[dimensionParam];

            // Candidate questions come only from the profile of the first allowed id; the other
            // allowed ids are not consulted here.
            var defaultProfile = ProfileQuestionsFactory.GetProfile(_context, entity.AllowedIds[0]);
            var defaultQuestions = defaultProfile.GetQuestions();
            // Matched questions are added to this collection, which is returned only if it ends up
            // non-empty.
            var dims = QuestionFactory.GetCollection(_context);
            foreach (object item in arList)
            {
                if (!IsHash(item))
                    continue;

                var hash = (Hashtable)item;

                // An index of -1 means no position hint. The index picks between repeated entries
                // of the same question within the default profile.
                var index = -1;
                if (hash.ContainsKey(ParamIndex))
                {
                    if (IsNumber(hash[ParamIndex]))
                    {
                        index = Convert.ToInt32(hash[ParamIndex]);
                    }
                }

                IQuestion question = null;

                // Prefer id

                if (hash.ContainsKey(ParamId) &&
                    IsNumber(hash[ParamId]))
                {
                    // The first match by id is kept as a fallback, but a match at exactly the
                    // requested index replaces it and ends the search. For example, with profile
                    // ids [7,3,7], {id:7,index:2} picks the third entry, while {id:7} or
                    // {id:7,index:1} picks the first.
                    var qid = Convert.ToInt32(hash[ParamId]);
                    for (var i = 0; i < defaultQuestions.Count; i++)
                    {
                        var q2 = defaultQuestions[i];
                        if (q2.Id != qid)
                            continue;

                        if (i == index)
                        {
                            question = q2;
                            break;
                        }

                        if (question == null)
                        {
                            question = q2;
                        }
                    }
                }

                // The shortcut is searched only when the id gave no match, and it uses the same
                // index rule as the id search.
                if (question == null && hash.ContainsKey(ParamShortcut))
                {
                    var qsh = hash[ParamShortcut].ToString();
                    for (var i = 0; i < defaultQuestions.Count; i++)
                    {
                        var q2 = defaultQuestions[i];
                        if (q2.Shortcut != qsh)
                            continue;

                        if (i == index)
                        {
                            question = q2;
                            break;
                        }

                        if (question == null)
                        {
                            question = q2;
                        }
                    }
                }

                // Items that match nothing are dropped without an error. The same question can be
                // added more than once if it is listed repeatedly.
                if (question != null)
                {
                    dims.Add(question);
                }
            }

            return dims.Count == 0 ? null : dims;
        }
        /// <summary>
        /// Accepts only a single number or string as the profile parameter, so arrays are ignored.
        /// The resolved id must be non-zero and in `AllowedIds`, and the whole question list of
        /// that profile is returned.
        /// </summary>
        private IQuestionCollection GetXTabProfileQuestionPortfolioLink(string profileParam, IPortfolioLinkEntityBase entity)
        {
            if (entity.Visibility != ePortfolioLinkEntityVisibility.SpecifiedOrProfiles ||
                !_request.Contains(profileParam) ||
                entity.AllowedIds.Count == 0)
            {
                return null;
            }

            if (IsNumber(_request[profileParam]) || IsString(_request[profileParam]))
            {
                var profileId = GetId(Table.ProfileQuestions, _request[profileParam].ToString());
                if (profileId != 0 && entity.AllowedIds.Contains(profileId))
                {
                    var profile = ProfileQuestionsFactory.GetProfile(_context, profileId);
                    if (profile != null)
                    {
                        // Return this profile
                        return profile.GetQuestions();
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Builds a question collection from an optional saved profile plus extra questions from
        /// the request. An empty `paramProfile` skips the profile, and an empty `paramQuestions`
        /// returns the profile alone. When `paramQuestions` is `ParamDefinition`, a string value is
        /// treated as one JSON item; for other parameter names a string is split on '|'. Extra
        /// questions are appended after the profile's questions, creating the collection if needed,
        /// and null is returned when nothing is found.
        /// </summary>
        private IQuestionCollection GetProfile(string paramProfile, string paramQuestions)
        {
            // Profile of questions (optional)

            IQuestionCollection profile = null;
            if (paramProfile != string.Empty && _request.Contains(paramProfile))
            {
                var profileId = GetId(Table.ProfileQuestions, _request[paramProfile].ToString());
                // A profile is used only when it is not deleted and belongs to the current survey.
                // Otherwise it is ignored, but request questions can still be added afterwards.
                if (profileId > 0)
                {
                    var profileObj = ProfileQuestionsFactory.GetProfile(_context, profileId);
                    if (profileObj != null)
                    {
                        if (profileObj.IsDeleted == false && profileObj.SurveyId == _context.Survey.Id)
                        {
                            profile = profileObj.GetQuestions();
                        }
                    }
                }
            }

            // User can complement the profile

            if (paramQuestions == string.Empty) // The profile replaces entierly the questions
                return profile;

            ArrayList arList;
            if (paramQuestions == ParamDefinition)
            {
                if (!_request.Contains(paramQuestions))
                    return profile;

                // For `ParamDefinition`, a plain string is one shortcut or one JSON item; it is
                // not split on pipes.
                if (_request.IsString(paramQuestions))
                {
                    // Must be a single question (string)

                    var q = JSONItemToQuestion(_request[paramQuestions].ToString());
                    if (q != null)
                    {
                        if (profile == null)
                        {
                            profile = QuestionFactory.GetCollection(_context);
                        }
                        profile.Add(q);
                    }

                    return profile;
                }

                if (!_request.IsArray(paramQuestions))
                    return profile;

                // Array of JSONItem = question shortcut(s) or wide hash

                arList = (ArrayList)_request[paramQuestions];
            }
            else
            {
                if (_request.IsString(paramQuestions))
                {
                    // Single string, may contain pipe separators

                    arList = new ArrayList();

                    // Empty pieces are dropped, so "Q1||Q2|" yields the shortcuts Q1 and Q2.
                    var splitted = _request[paramQuestions].ToString().Split('|');
                    foreach (var shortcut in splitted.Where(shortcut => shortcut.Length > 0))
                    {
                        arList.Add(shortcut);
                    }
                }
                else if (_request.IsArray(paramQuestions))
                {
                    arList = (ArrayList)_request[paramQuestions];
                }
                else
                {
                    return profile;
                }
            }

            // Parse and complete

            foreach (var question in arList.Cast<object>().Select(JSONItemToQuestion).Where(q => q != null))
            {
                if (profile == null)
                {
                    profile = QuestionFactory.GetCollection(_context);
                }
                profile.Add(question);
            }

            return profile;
        }
        /// <summary>
        /// Copies the entries of a nested "properties" hashtable to the top level, where the nested
        /// values win. For example, {caption:"A", properties:{caption:"B", sort:1}} becomes caption
        /// "B" with sort 1 added. The same hashtable is changed in place and returned, and its
        /// "properties" key remains. The type test compares the runtime type name, so a subclass of
        /// Hashtable is not merged.
        /// </summary>
        private static Hashtable JSONMergeProperties(Hashtable h)
        {
            if (h.ContainsKey("properties") && h["properties"].GetType().Name == "Hashtable")
            {
                var properties = (Hashtable)h["properties"];
                foreach (string fieldName in properties.Keys)
                {
                    if (h.ContainsKey(fieldName))
                    {
                        // Overwrite
                        h[fieldName] = properties[fieldName];
                    }
                    else
                    {
                        h.Add(fieldName, properties[fieldName]);
                    }
                }
            }

            return h;
        }
        /// <summary>
        /// Converts one JSON item into a question. A string is looked up as a shortcut or key, and
        /// a hashtable is looked up and then has its fields applied. Any other runtime type, chosen
        /// by exact type name, returns null.
        /// </summary>
        private IQuestion JSONItemToQuestion(object jsonItem)
        {
            switch (jsonItem.GetType().Name)
            {
                case "String":
                {
                    // JSONItem = Shortcut only
                    var shortcut = (string)jsonItem;
                    return shortcut == string.Empty ? null : QuestionFactory.GetQuestionByShortcutOrKey(_context, shortcut);
                }
                case "Hashtable":
                {
                    // JSONItem = { <properties> }

                    var h = JSONMergeProperties((Hashtable)jsonItem);

                    // A hashtable must name its question through "key" or the shortcut field;
                    // otherwise it yields no question.
                    if (!h.ContainsKey("key") && !h.ContainsKey(ParamShortcut))
                        return null;

                    // Sets question's properties with default values then with JSONItem source

                    string shortcutOrKey = h.ContainsKey("key") ? h["key"].ToString() : h[ParamShortcut].ToString();
                    var dimension = QuestionFactory.GetQuestionByShortcutOrKey(_context, shortcutOrKey);

                    if (dimension == null)
                    {
                        if (h.ContainsKey("key") && h.ContainsKey(ParamShortcut))
                        {
                            dimension = QuestionFactory.GetQuestionByShortcut(_context, h[ParamShortcut].ToString());
                        }
                    }

                    if (dimension == null)
                        return null;

                    // Generic properties
                    JSONItemLSWU(h, dimension.Properties);
                    JSONItemFormatting(h, dimension.Formatting);

                    // Dimension specific properties

                    foreach (string fieldName in h.Keys)
                    {
                        // `ParamName` and `ParamCaption` both set the caption. If both are
                        // present, whichever key the Hashtable enumerates last wins, and Hashtable
                        // enumeration order is not defined.
                        switch (fieldName)
                        {
                            case ParamName:
                            case ParamCaption:

                                dimension.Caption = h[fieldName].ToString();
                                break;

                            case "sort":

                                    // The current sort is passed in with the JSON value, and the
                                    // result is assigned back. The same pattern is used for the
                                    // raw-data sort below.
                                    dimension.Settings.Sort = JSONItemConvertToSort(h[fieldName], dimension.Settings.Sort);
                                break;

                            case "sortOnRawData":

                                    dimension.Settings.RawDataSort = JSONItemConvertToSort(h[fieldName], dimension.Settings.RawDataSort);
                                break;

                            case "statistic":

                                dimension.Settings.AllowStatisticCalculation = JSONItemConvertToBool(h[fieldName]);
                                break;
                                
                            case "aggregation":

                                // A non-numeric aggregation value is ignored and the current
                                // setting is kept.
                                if (IsNumber(h[fieldName]))
                                {
                                    dimension.Settings.Aggregation = Convert.ToInt32(h[fieldName]);
                                }
                                break;

                            case "breakAfter":

                                dimension.Settings.IsBreakAfter = JSONItemConvertToBool(h[fieldName]);
                                break;
                        }
                    }

                    // Responses

                    JSONItemTreatResponses(h, dimension);

                    return dimension;
                }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Handles three cases by which keys are present. With only responses, the list is rebuilt
        /// from the listed ones; with only excludeResponses, the listed entry codes are deselected;
        /// with both, the listed responses are updated in place and then the exclusions are
        /// applied. In the first two cases a non-array value returns at once, which also skips the
        /// total response.
        /// </summary>
        private void JSONItemTreatResponses(Hashtable h, IQuestion q)
        {
            var responseIds = new ResponseIds();
            if (h.ContainsKey(ParamResponses) && !h.ContainsKey("excludeResponses"))
            {
                if (!IsArray(h[ParamResponses]))
                    return;

                // The clone is taken before `Clear`, so `JSONItemSelectedResponses` can pick from
                // the original responses while refilling `q.Responses`. `responseIds` is shared
                // with it and later used for the total response's entry code.
                var all = q.Responses.Clone();

                q.Responses.Clear();
                JSONItemSelectedResponses((ArrayList)h[ParamResponses], all, q.Responses, responseIds, true);
            }
            else if (h.ContainsKey("excludeResponses") && !h.ContainsKey(ParamResponses))
            {
                // Exclude some responses

                if (!IsArray(h["excludeResponses"]))
                    return;

                var exclusion = (ArrayList)h["excludeResponses"];
                foreach (object item in exclusion)
                {
                    var r = q.Responses.GetFromUniqueIdentifier(item.ToString());
                    if (r != null)
                    {
                        r.IsSelected = false;
                    }
                }
            }
            else if (h.ContainsKey(ParamResponses) && h.ContainsKey("excludeResponses"))
            {
                if (IsArray(h[ParamResponses]))
                {
                    // Update only mentioned responses

                    var arResponses = (ArrayList)h[ParamResponses];
                    foreach (object item in arResponses)
                    {
                        // item must be a Hashtable
                        if (!IsHash(item))
                            continue;

                        // Each entry must be a hashtable with "entryCode" once its properties are
                        // merged. Entries whose code matches no response are skipped.
                        var hResponse = JSONMergeProperties((Hashtable)item);
                        if (!hResponse.ContainsKey("entryCode"))
                            continue;

                        var response = q.Responses.GetFromUniqueIdentifier(hResponse["entryCode"].ToString());
                        if (response == null)
                        {
                            // Not found
                            continue;
                        }

                        JSONItemResponse(hResponse, response, true);
                    }
                }

                // Exclusions run after the updates, so a response both updated and excluded ends
                // up unselected.
                if (IsArray(h["excludeResponses"]))
                {
                    var exclusion = (ArrayList)h["excludeResponses"];
                    foreach (object item in exclusion)
                    {
                        var r = q.Responses.GetFromUniqueIdentifier(item.ToString());
                        if (r != null)
                        {
                            r.IsSelected = false;
                        }
                    }
                }
            }

            // A total response is added only when the item gives a hashtable for it and
            // `GetTotalResponse` enables it. Position 0 inserts it first, and any other position
            // appends it.
            if (h.ContainsKey("totalResponse") && IsHash(h["totalResponse"]))
            {
                var totResp = GetTotalResponse((Hashtable)h["totalResponse"], responseIds);
                if (!totResp.Enable)
                {
                    return;
                }

                if (totResp.Position == 0)
                {
                    // Add at beginning
                    q.Responses.Insert(0, totResp.Response);
                }
                else
                {
                    // Add at end
                    q.Responses.Add(totResp.Response);
                }
            }
        }

        /// <summary>
        /// Builds an optional total response. It stays disabled unless a non-blank script is given
        /// or groupAll is true, and also when "enable" is false. With a script it becomes a
        /// calculated response; otherwise it becomes a default response grouping all responses. The
        /// position is normalised to 0 for first or 1 for last.
        /// </summary>
        private TotalResponse GetTotalResponse(Hashtable h, ResponseIds responseIds = null)
        {
            if (responseIds == null)
            {
                responseIds = new ResponseIds();
            }
            
            // A response object is always created, even when the total is disabled, so callers
            // must check `Enable` before using it.
            var result = new TotalResponse {Enable = false, Position = 0, Response = QuestionFactory.GetResponse(_context)};

            // Properties

            var h2 = JSONMergeProperties(h);

            var groupAll = false;
            if (h2.ContainsKey("groupAll"))
            {
                groupAll = JSONItemConvertToBool(h2["groupAll"]);
            }

            string script = null;
            if (h2.ContainsKey(ParamScript))
            {
                script = h2[ParamScript].ToString();
            }

            if (string.IsNullOrWhiteSpace(script) && groupAll == false)
            {
                // No calculation and group all = false: exit
                return result;
            }

            // Enable?

            var enable = true;
            if (h2.ContainsKey("enable"))
            {
                enable = JSONItemConvertToBool(h2["enable"]);
            }
            if (!enable)
            {
                // Exit
                return result;
            }

            result.Enable = true;
            
            // The JSON properties are applied first, so the `Type` and `EntryCode` set just below
            // are the final values for those fields.
            JSONItemResponse(h2, result.Response, true);
            
            if (!string.IsNullOrWhiteSpace(script))
            {
                // Override calculation
                result.Response.Type = eResponseType.Calculated;
                // The entry code comes from the shared `responseIds` and is written as an
                // invariant-culture string.
                result.Response.EntryCode = responseIds.PeekCalculatedResponseId().ToString(CultureInfo.InvariantCulture);
                result.Response.Script = script;
            }
            else
            {
                // Default
                result.Response.Type = eResponseType.Default;
                result.Response.EntryCode = responseIds.PeekResponseGroupId().ToString(CultureInfo.InvariantCulture);
                result.Response.IsGroupAllResponses = true;
            }

            // Position in the list

            if (h2.ContainsKey("position"))
            {
                if (IsNumber(h2["position"]))
                {
                    // Any non-zero number means last. For example, 5 or -1 both become 1, while 0
                    // stays first.
                    result.Position = Convert.ToInt32(h2["position"]);
                    if (result.Position != 0)
                    {
                        result.Position = 1;
                    }
                }
                else if (IsString(h2["position"]))
                {
                    // The strings "first" and "last" match regardless of case. Any other string
                    // leaves the position at 0, which puts the total first.
                    var val = h2["position"].ToString().ToLowerInvariant();
                    switch (val)
                    {
                        case "first":
                            result.Position = 0;
                            break;
                        case "last":
                            result.Position = 1;
                            break;
                    }
                }
            }

            return result;
        }
    }
}
