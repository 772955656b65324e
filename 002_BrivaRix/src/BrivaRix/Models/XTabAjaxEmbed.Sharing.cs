/*
 * Handles the sharing, survey state, tab style and user info actions of the xtab Ajax endpoint.
 * Each Execute method reads the shared _request parameters and _context, reports an error key
 * through SetException or a JSON answer through SetSuccessOutput, and returns false or true. For
 * sharing, the Execute methods choose one entity type by testing request parameters in a fixed
 * order and load that entity with its Get...ForSharing helper. They then pass it to SaveSharing or
 * DeleteSharing, which check the reshare right, turn the sharings array into a collection through
 * GetContactsForSharing, apply it, and answer with the sharings as stored afterwards.
 */
using System;
using System.Collections;
using System.Web;
using VelsaTix.Assets;
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using VelsaTix.DataAccessLayer.Schemas;
using VelsaTix.Layout;
using VelsaTix.Properties;
using VelsaTix.Survey;
using VelsaTix.Survey.UserData;
using VelsaTix.User;

namespace BrivaRix.Models
{
    /// <summary>
    /// Ajax call from an xtab. Allow to save, delete, ... on the xtab or subpopulation.
    /// </summary>
    public partial class XTabAjaxEmbed : IExceptionnable
    {
        #region "actions"
        
        #region sharings
        /// <summary>
        /// Get the subpopulation for sharing from the parameters
        /// </summary>
        /// <returns>sub population found or null</returns>
        private ISubPopulation GetSubPopulationForSharing()
        {
            // Every getter in this region follows the same steps: the parameter is present, GetId
            // gives a value above zero, the factory returns an object, and that object is not
            // deleted (and, for most types, belongs to the current survey). Each failure sets a
            // message key and returns null, so callers only test for null and set no second error.
            if (!_request.Contains(ParamSubPopulation))
            {
                SetException("error.incompleteQuery");
                return null;
            }

            // GetId turns the raw parameter into a numeric id for the given table; zero or a
            // negative value is treated as no match, so the factory is never asked for such an id.
            int id = GetId(Table.SubPopulations, _request[ParamSubPopulation].ToString());
            if (id <= 0)
            {
                SetException("error.cannotFoundSpecifySubPopulation");
                return null;
            }

            //check if subpopulation exists
            ISubPopulation subpop = SubPopulationFactory.GetSubPopulation(_context, id);
            if (subpop == null)
            {
                SetException("error.cannotFoundSpecifySubPopulation");
                return null;
            }

            // A sub population of another survey gets the same message as a missing one, so the
            // answer does not tell the two apart. The comparison reads _context.Survey.Id without
            // a null test, so these lookups expect a survey in the context.
            if ((subpop.IsDeleted) || (subpop.SurveyId != _context.Survey.Id))
            {
                SetException("error.cannotFoundSpecifySubPopulation");
                return null;
            }

            return subpop;
        }

        /// <summary>
        /// Get the calculated question for sharing from the parameters
        /// </summary>
        /// <returns>calculated question found or null</returns>
        private ICalculatedQuestion GetCalculatedQuestionForSharing()
        {
            if (!_request.Contains(ParamCalculatedQuestion))
            {
                SetException("error.incompleteQuery");
                return null;
            }

            int id = GetId(Table.CalculatedQuestions, _request[ParamCalculatedQuestion].ToString());
            if (id <= 0)
            {
                SetException("error.cannotFoundSpecifyCalculatedQuestion");
                return null;
            }

            //check if calculated question exists
            ICalculatedQuestion calcq = CalculatedQuestionFactory.GetCalculatedQuestion(_context, id);
            if (calcq == null)
            {
                SetException("error.cannotFoundSpecifyCalculatedQuestion");
                return null;
            }

            // Same rule as for sub populations: deleted items and items of another survey are both
            // answered as not found.
            if ((calcq.IsDeleted) || (calcq.SurveyId != _context.Survey.Id))
            {
                SetException("error.cannotFoundSpecifyCalculatedQuestion");
                return null;
            }

            return calcq;
        }

        /// <summary>
        /// Get the profile for sharing from the parameters
        /// </summary>
        /// <returns>profile found or null</returns>
        private IProfileQuestions GetProfileQuestionsForSharing()
        {
            if (!_request.Contains(ParamProfile))
            {
                SetException("error.incompleteQuery");
                return null;
            }

            int id = GetId(Table.ProfileQuestions, _request[ParamProfile].ToString());
            if (id <= 0)
            {
                SetException("error.cannotFoundProfile");
                return null;
            }

            //check if profile exists
            IProfileQuestions prof = ProfileQuestionsFactory.GetProfile(_context, id);
            if (prof == null)
            {
                SetException("error.cannotFoundProfile");
                return null;
            }

            if ((prof.IsDeleted) || (prof.SurveyId != _context.Survey.Id))
            {
                SetException("error.cannotFoundProfile");
                return null;
            }

            return prof;
        }

        /// <summary>
        /// Get the portfolio for sharing from the parameters
        /// </summary>
        /// <returns>portfolio found or null</returns>
        private IPortfolio GetPortfolioForSharing()
        {
            if (!_request.Contains(ParamPortfolio))
            {
                SetException("error.incompleteQuery");
                return null;
            }

            int id = GetId(Table.Portfolios, _request[ParamPortfolio].ToString());
            if (id <= 0)
            {
                SetException("error.cannotFoundPortfolio");
                return null;
            }

            //check if portfolio exists
            IPortfolio portfolio = PortfolioFactory.GetPortfolio(_context, id);
            if (portfolio == null)
            {
                SetException("error.cannotFoundPortfolio");
                return null;
            }

            if ((portfolio.IsDeleted) || (portfolio.SurveyId != _context.Survey.Id))
            {
                SetException("error.cannotFoundPortfolio");
                return null;
            }

            return portfolio;
        }

        /// <summary>
        /// Get the xtab settings for sharing from the parameters
        /// </summary>
        /// <returns>xtab settings found or null</returns>
        private IXTabSettings GetXTabSettingsForSharing()
        {
            if (!_request.Contains(ParamSettings))
            {
                SetException("error.incompleteQuery");
                return null;
            }

            int id = GetId(Table.XTabSettings, _request[ParamSettings].ToString());
            if (id <= 0)
            {
                SetException("error.cannotFoundSpecifyXTabSettings");
                return null;
            }

            //check if xtab setting exists
            IXTabSettings xts = XTabSettingsFactory.GetSettings(_context, id);
            if (xts == null)
            {
                SetException("error.cannotFoundSpecifyXTabSettings");
                return null;
            }

            // Settings stored with SurveyId 0 pass whatever the current survey is, while any other
            // survey id must match; for example settings with SurveyId 0 are accepted in survey
            // 12, but settings of survey 7 are not.
            if ((xts.IsDeleted) || ((xts.SurveyId != 0) && (xts.SurveyId != _context.Survey.Id)))
            {
                SetException("error.cannotFoundSpecifyXTabSettings");
                return null;
            }

            return xts;
        }

        /// <summary>
        /// Get the tab style for sharing from the parameters
        /// </summary>
        /// <returns>tab style found or null</returns>
        private ITabStyle GetTabStyleForSharing()
        {
            if (!_request.Contains(ParamTabStyle))
            {
                SetException("error.incompleteQuery");
                return null;
            }

            int id = GetId(Table.TabStyles, _request[ParamTabStyle].ToString());
            if (id <= 0)
            {
                SetException("error.cannotFoundSpecifyTabStyle");
                return null;
            }

            //check if tab style exists
            ITabStyle ts = TabStyleFactory.GetTabStyle(_context, id);
            if (ts == null)
            {
                SetException("error.cannotFoundSpecifyTabStyle");
                return null;
            }

            // Unlike the survey-bound getters above, a tab style is tested only for deletion, not
            // for the survey it belongs to.
            if (ts.IsDeleted)
            {
                SetException("error.cannotFoundSpecifyTabStyle");
                return null;
            }

            return ts;
        }

        /// <summary>
        /// Get the chart template for sharing from the parameters
        /// </summary>
        /// <returns>chart template found or null</returns>
        private IChartTemplate GetChartTemplateForSharing()
        {
            // Either the chart template parameter or the chart parameter identifies the template;
            // when both are sent, the chart template parameter wins.
            if ((!_request.Contains(ParamChartTemplate) && (!_request.Contains(ParamChart))))
            {
                SetException("error.incompleteQuery");
                return null;
            }

            string identifier = (_request.Contains(ParamChartTemplate) ? _request[ParamChartTemplate].ToString() : _request[ParamChart].ToString());

            int id = GetId(Table.ChartTemplates, identifier);
            if (id <= 0)
            {
                SetException("error.cannotFoundSpecifyChartTemplate");
                return null;
            }

            //check if chart template exists
            IChartTemplate chartTemplate = ChartTemplateFactory.GetChartTemplate(_context, id);
            // An object with Id 0 counts as not found here, in addition to null and deleted ones;
            // the resource and theme getters below apply the same three tests and, like this one,
            // no survey test.
            if ((chartTemplate == null) || (chartTemplate.Id == 0) || (chartTemplate.IsDeleted))
            {
                SetException("error.cannotFoundSpecifyChartTemplate");
                return null;
            }

            return chartTemplate;
        }

        /// <summary>
        /// Get the resource for sharing from the parameters
        /// </summary>
        /// <returns>resource found or null</returns>
        private IResource GetResourceForSharing()
        {
            if (!_request.Contains(ParamResource))
            {
                SetException("error.incompleteQuery");
                return null;
            }

            int id = GetId(Table.Resources, _request[ParamResource].ToString());
            if (id <= 0)
            {
                SetException("error.cannotFoundResource");
                return null;
            }

            //check if resource exists
            IResource resource = ResourceFactory.GetResource(_context, id);
            if ((resource == null) || (resource.Id == 0) || (resource.IsDeleted))
            {
                SetException("error.cannotFoundResource");
                return null;
            }

            return resource;
        }

        /// <summary>
        /// Get the theme of a portfolio for sharing from the parameters
        /// </summary>
        /// <returns>theme found or null</returns>
        private IPortfolioLinkTheme GetPortfolioLinkThemeForSharing()
        {
            if (!_request.Contains(ParamPortfolioLinkTheme))
            {
                SetException("error.incompleteQuery");
                return null;
            }

            // The theme id is resolved against the PortfolioLinksThemes table but the object is
            // loaded through PortfolioFactory.GetTheme.
            int id = GetId(Table.PortfolioLinksThemes, _request[ParamPortfolioLinkTheme].ToString());
            if (id <= 0)
            {
                SetException("error.cannotFoundTheme");
                return null;
            }

            //check if theme exists
            IPortfolioLinkTheme theme = PortfolioFactory.GetTheme(_context, id);
            if ((theme == null) || (theme.Id == 0) || (theme.IsDeleted))
            {
                SetException("error.cannotFoundTheme");
                return null;
            }

            return theme;
        }

        /// <summary>
        /// Get the contacts for sharing from the parameters
        /// </summary>
        /// <param name="toRemove">check also if element exist in collection is exist</param>
        /// <returns>collection of sharings, or null on error</returns>
        private IUserSharingBaseCollection GetContactsForSharing(IDbObjectSharing entity, bool toRemove = false)
        {
            // The sharings parameter must be an array of hashes; each hash describes one recipient
            // with a type, a guid unless the type is all, and optional numeric permission and
            // resharing values.
            if (!_request.Contains(ParamSharings))
            {
                SetException("error.expectedSharingsParameter");
                return null;
            }

            if (!IsArray(_request[ParamSharings]))
            {
                SetException("error.invalidSharingsParameter");
                return null;
            }

            // The result starts empty and receives only entries that pass every test, so an array
            // whose items are all skipped yields an empty collection; null is kept for a rejected
            // request.
            IUserSharingBaseCollection collection = UserSharingFactory.GetBaseCollection();
            ArrayList array = (ArrayList)_request[ParamSharings];

            // The contact collection is built once per call and serves both the SeeAll test and
            // every contact lookup inside the loop.
            IUserContactCollection userContacts = UserFactory.GetUserContactCollection(_context);

            foreach (object item in array)
            {
                // Malformed items, meaning those that are not a hash or have no type, are skipped
                // silently instead of failing the whole request.
                if (!IsHash(item))
                {
                    continue;
                }

                Hashtable hash = (Hashtable)item;
                if (!hash.ContainsKey(ParamType))
                {
                    continue;
                }

                // A missing or non-numeric permission defaults to 0. The (double) cast needs the
                // boxed value to be a double; any other boxed numeric type would make the unboxing
                // throw InvalidCastException.
                int permission = 0;
                if ((hash.ContainsKey("permission")) && (IsNumber(hash["permission"])))
                {
                    permission = Converter.ToInt((double)hash["permission"]);
                    // Permission is allowed from 0 to 3; an out-of-range value such as 4 rejects
                    // the whole request and discards the entries already gathered.
                    if ((permission < 0) || (permission > 3))
                    {
                        SetException("error.invalidPermissionParameter");
                        return null;
                    }
                }

                int resharing = 0;
                if ((hash.ContainsKey("resharing")) && (IsNumber(hash["resharing"])))
                {
                    resharing = Converter.ToInt((double)hash["resharing"]);
                    // Resharing is a flag, 0 or 1; for example an item with a type, a guid and
                    // permission 2 but no resharing key gives permission 2 and resharing 0.
                    if ((resharing < 0) || (resharing > 1))
                    {
                        SetException("error.invalidResharingParameter");
                        return null;
                    }
                }

                IUserSharingBase sharing;

                // The type value all is compared exactly; any other string goes through the guid
                // and type checks below.
                if (hash[ParamType].ToString() == "all")
                {
                    // Sharing with everybody needs SeeAll on the user's contacts, but removing
                    // such a sharing does not, so a user without SeeAll can still withdraw an all
                    // sharing.
                    if ((!toRemove) && (!userContacts.SeeAll))
                    {
                        SetException("error.notAllowedToShareWithEveryBody");
                        return null;
                    }

                    // The all entry has no single target entity, hence id 0.
                    sharing = UserSharingFactory.GetUserSharingBase(UserEntityType.All, 0, permission, resharing);
                }
                else
                {
                    // Every other type needs a guid; its absence fails the whole request, unlike a
                    // missing type, which only skips the item.
                    if (!hash.ContainsKey("guid"))
                    {
                        SetException("error.invalidSharingsParameter");
                        return null;
                    }

                    // An entry naming the current user is skipped, so no sharing with oneself is
                    // added or removed through this list.
                    if (hash["guid"].ToString() == _context.User.GUID)
                    {
                        continue;
                    }

                    // The type string is validated before GetUserEntityFromString converts it; an
                    // unknown type fails the request.
                    if (!IsCorrectUserEntityTypeString(hash[ParamType].ToString()))
                    {
                        SetException("error.invalidSharingsParameter");
                        return null;
                    }

                    // toRemove is forwarded to the contact lookup; a guid that yields no contact
                    // is skipped rather than reported.
                    IUserEntity contact = userContacts.GetContact(GetUserEntityFromString(hash[ParamType].ToString()), hash["guid"].ToString(), toRemove);
                    if (contact == null)
                    {
                        continue;
                    }

                    // The test compares with entity.CreatedBy, not with the current user, so an
                    // entry naming the creator is dropped even when someone else edits the
                    // sharings.
                    if ((contact.Type == UserEntityType.User) && (contact.Id == entity.CreatedBy))
                    {
                        //user if self has have always full permissions
                        continue;
                    }

                    sharing = UserSharingFactory.GetUserSharingBase(contact.Type, contact.Id, permission, resharing);
                }

                // Both branches assign sharing, but the entry is added only when the factory
                // returned a non-null object.
                if (sharing != null)
                {
                    collection.Add(sharing);
                }
            }

            return collection;
        }

        /// <summary>
        /// Execute the get sharings action
        /// </summary>
        /// <returns>true if all is ok else false</returns>
        private bool ExecuteGetSharings()
        {
            // sharings stays null when no known entity parameter is present, which the test after
            // the chain turns into an incomplete query error.
            IUserSharingCollection sharings = null;

            // The entity parameters are tested in a fixed order and the first present one wins; a
            // request carrying both a sub population and a profile reads the sub population's
            // sharings. The save and delete actions use the same order.
            if (_request.Contains(ParamSubPopulation))
            {
                ISubPopulation subpop = GetSubPopulationForSharing();
                if (subpop == null)
                {
                    return false;
                }

                sharings = subpop.GetSharings();
            }
            else if (_request.Contains(ParamCalculatedQuestion))
            {
                ICalculatedQuestion calcq = GetCalculatedQuestionForSharing();
                if (calcq == null)
                {
                    return false;
                }

                sharings = calcq.GetSharings();
            }
            else if (_request.Contains(ParamProfile))
            {
                IProfileQuestions prof = GetProfileQuestionsForSharing();
                if (prof == null)
                {
                    return false;
                }

                sharings = prof.GetSharings();
            }
            else if (_request.Contains(ParamPortfolio))
            {
                IPortfolio portfolio = GetPortfolioForSharing();
                if (portfolio == null)
                {
                    return false;
                }

                sharings = portfolio.GetSharings();
            }
            else if (_request.Contains(ParamSettings))
            {
                IXTabSettings xts = GetXTabSettingsForSharing();
                if (xts == null)
                {
                    return false;
                }

                sharings = xts.GetSharings();
            }
            else if (_request.Contains(ParamTabStyle))
            {
                ITabStyle ts = GetTabStyleForSharing();
                if (ts == null)
                {
                    return false;
                }

                sharings = ts.GetSharings();
            }
            else if ((_request.Contains(ParamChartTemplate)) || (_request.Contains(ParamChart)))
            {
                IChartTemplate chartTemplate = GetChartTemplateForSharing();
                if (chartTemplate == null)
                {
                    return false;
                }

                sharings = chartTemplate.GetSharings();
            }
            else if (_request.Contains(ParamResource))
            {
                IResource resource = GetResourceForSharing();
                if (resource == null)
                {
                    return false;
                }

                sharings = resource.GetSharings();
            }
            else if (_request.Contains(ParamPortfolioLinkTheme))
            {
                IPortfolioLinkTheme theme = GetPortfolioLinkThemeForSharing();
                if (theme == null)
                {
                    return false;
                }

                sharings = theme.GetSharings();
            }

            if (sharings == null)
            {
                SetException("error.incompleteQuery");
                return false;
            }

            // The collection is converted to its base form before serializing, the same form that
            // SaveSharing and DeleteSharing send back.
            SetSuccessOutput(sharings.ToCollectionBase().ToJSON(), false);
            return true;
        }

        /// <summary>
        /// Save sharing on the entity specified in parameters
        /// </summary>
        /// <returns>true if all is ok else false</returns>
        private bool SaveSharing(string entityType, IDbObjectSharing entity, bool searchGlobally = false)
        {
            // A null entity means the getter already failed and set its message, so no further
            // message is set here.
            if (entity == null)
            {
                return false;
            }

            //sharing entity has to be save before
            if (entity.CreatedBy != _context.User.Id)
            {
                //check if current user has permission to save sharing on this entity...
                if (UserSharingFactory.GetResharePermission(_context, entityType, entity.Id, searchGlobally) < 1)
                {
                    // Reached only when a user other than the creator has a reshare permission
                    // below 1; the creator is never checked, and searchGlobally is forwarded to
                    // the permission lookup unchanged.
                    SetException("error.notAllowedToShareThisItem");
                    return false;
                }
            }

            // Contacts are parsed only after the permission check passes, so an unauthorized
            // request is refused before its sharings payload is validated.
            IUserSharingBaseCollection sharings = GetContactsForSharing(entity);
            if(sharings == null) return false;

            // An empty collection skips entity.SaveSharing but still returns success with the
            // stored sharings, for example when the only entry named the current user. On failure
            // the entity's LastException message is preferred over the generic key.
            if ((sharings.Count != 0) && (!entity.SaveSharing(sharings)))
            {
                string msg = "error.unhandleError";
                if (entity.LastException != null)
                {
                    msg = entity.LastException.Message;
                }

                SetException(msg);
                return false;
            }

            // The answer is the stored list read back after saving, not the submitted entries, so
            // the client sees the full current state; a null list is sent as an empty JSON array.
            IUserSharingCollection sharingsInDb = entity.GetSharings();

            SetSuccessOutput(sharingsInDb == null ? "[]" : sharingsInDb.ToCollectionBase().ToJSON(), false);
            return true;
        }

        /// <summary>
        /// Execute the save sharing action
        /// </summary>
        /// <returns>true if all is ok else false</returns>
        private bool ExecuteSaveSharing()
        {
            // The sharings parameter is checked before any entity lookup, so its absence is
            // reported even when the entity id is also wrong.
            if (!_request.Contains(ParamSharings))
            {
                SetException("error.expectedSharingsParameter");
                return false;
            }

            if (_request.Contains(ParamSubPopulation))
            {
                ISubPopulation subpop = GetSubPopulationForSharing();
                // Each branch returns whatever SaveSharing returns; a null entity from the getter
                // leads to false with the getter's message.
                return SaveSharing("subpopulation", subpop);
            }

            if (_request.Contains(ParamCalculatedQuestion))
            {
                ICalculatedQuestion calcq = GetCalculatedQuestionForSharing();
                return SaveSharing("calculatedquestion", calcq);
            }

            if (_request.Contains(ParamProfile))
            {
                IProfileQuestions profile = GetProfileQuestionsForSharing();
                // ParamProfile, ParamPortfolio and ParamResource double as the entity type strings
                // here, while the other types pass literal names.
                return SaveSharing(ParamProfile, profile);
            }

            if (_request.Contains(ParamPortfolio))
            {
                IPortfolio portfolio = GetPortfolioForSharing();
                return SaveSharing(ParamPortfolio, portfolio);
            }

            if (_request.Contains(ParamSettings))
            {
                IXTabSettings xts = GetXTabSettingsForSharing();
                // The types whose getters do not insist on the current survey (xtab settings, tab
                // styles, chart templates, resources, portfolio themes) pass searchGlobally as
                // true; sub populations, calculated questions, profiles and portfolios keep the
                // default false.
                return SaveSharing("xtabsettings", xts, true);
            }

            if (_request.Contains(ParamTabStyle))
            {
                ITabStyle ts = GetTabStyleForSharing();
                return SaveSharing("tabstyle", ts, true);
            }

            if ((_request.Contains(ParamChartTemplate)) || (_request.Contains(ParamChart)))
            {
                IChartTemplate chartTemplate = GetChartTemplateForSharing();
                return SaveSharing("charttemplate", chartTemplate, true);
            }

            if (_request.Contains(ParamResource))
            {
                IResource resource = GetResourceForSharing();
                return SaveSharing(ParamResource, resource, true);
            }

            if (_request.Contains(ParamPortfolioLinkTheme))
            {
                IPortfolioLinkTheme theme = GetPortfolioLinkThemeForSharing();
                return SaveSharing("portfoliolinktheme", theme, true);
            }

            // Reached only when none of the entity parameters is present.
            SetException("error.incompleteQuery");
            return false;
        }

        /// <summary>
        /// Delete sharing on the entity specified in parameters
        /// </summary>
        /// <returns>true if all is ok else false</returns>
        private bool DeleteSharing(string entityType, IDbObjectSharing entity, bool searchGlobally = false)
        {
            // Mirrors SaveSharing with the same null handling and reshare check, so removing
            // sharings needs the same right as adding them.
            if (entity == null)
            {
                return false;
            }

            //sharing entity has to be save before
            if (entity.CreatedBy != _context.User.Id)
            {
                //check if current user has permission to save sharing on this entity...
                if (UserSharingFactory.GetResharePermission(_context, entityType, entity.Id, searchGlobally) < 1)
                {
                    SetException("error.notAllowedToShareThisItem");
                    return false;
                }
            }

            // toRemove is true here, which lets an all entry through without SeeAll and is
            // forwarded to the contact lookup.
            IUserSharingBaseCollection sharings = GetContactsForSharing(entity, true);
            if(sharings == null) return false;

            // An empty collection is not an error: nothing is deleted and the current sharings are
            // returned.
            if ((sharings.Count != 0) && (!entity.DeleteSharing(sharings)))
            {
                string msg = "error.unhandleError";
                if (entity.LastException != null)
                {
                    msg = entity.LastException.Message;
                }

                SetException(msg);
                return false;
            }

            IUserSharingCollection sharingsInDb = entity.GetSharings();

            SetSuccessOutput(sharingsInDb == null ? "[]" : sharingsInDb.ToCollectionBase().ToJSON(), false);
            return true;
        }

        /// <summary>
        /// Execute the delete sharing action
        /// </summary>
        /// <returns>true if all is ok else false</returns>
        private bool ExecuteDeleteSharing()
        {
            // Uses the same parameter order and entity type strings as ExecuteSaveSharing, so a
            // save and a delete with the same parameters act on the same entity and the same
            // permission lookup.
            if (!_request.Contains(ParamSharings))
            {
                SetException("error.expectedSharingsParameter");
                return false;
            }

            if (_request.Contains(ParamSubPopulation))
            {
                ISubPopulation subpop = GetSubPopulationForSharing();
                return DeleteSharing("subpopulation", subpop);
            }

            if (_request.Contains(ParamCalculatedQuestion))
            {
                ICalculatedQuestion calcq = GetCalculatedQuestionForSharing();
                return DeleteSharing("calculatedquestion", calcq);
            }

            if (_request.Contains(ParamProfile))
            {
                IProfileQuestions profile = GetProfileQuestionsForSharing();
                return DeleteSharing(ParamProfile, profile);
            }

            if (_request.Contains(ParamPortfolio))
            {
                IPortfolio portfolio = GetPortfolioForSharing();
                return DeleteSharing(ParamPortfolio, portfolio);
            }

            if (_request.Contains(ParamSettings))
            {
                IXTabSettings xts = GetXTabSettingsForSharing();
                return DeleteSharing("xtabsettings", xts, true);
            }

            if (_request.Contains(ParamTabStyle))
            {
                ITabStyle ts = GetTabStyleForSharing();
                return DeleteSharing("tabstyle", ts, true);
            }

            if ((_request.Contains(ParamChartTemplate)) || (_request.Contains(ParamChart)))
            {
                IChartTemplate chartTemplate = GetChartTemplateForSharing();
                return DeleteSharing("charttemplate", chartTemplate, true);
            }

            if (_request.Contains(ParamResource))
            {
                IResource resource = GetResourceForSharing();
                return DeleteSharing(ParamResource, resource, true);
            }

            if (_request.Contains(ParamPortfolioLinkTheme))
            {
                IPortfolioLinkTheme theme = GetPortfolioLinkThemeForSharing();
                return DeleteSharing("portfoliolinktheme", theme, true);
            }

            SetException("error.incompleteQuery");
            return false;
        }
        #endregion

        #region survey state
        /// <summary>
        /// Execute the get survey status action
        /// </summary>
        /// <returns>true if all is ok else false</returns>
        private bool ExecuteGetSurveyStatus()
        {
            // Unlike the sharing getters, this action tests for a missing survey before using it.
            if (_context.Survey == null)
            {
                SetException("error.cannotFoundSurvey");
                return false;
            }

            TalraRelState state = SurveyFactory.GetSurveyState(_context);
            SetSuccessOutput(state.ToJSON(), false);

            return true;
        }
        #endregion

        #region tab styles
        /// <summary>
        /// Execute the get tab styles action
        /// </summary>
        /// <returns>true if all is ok else false</returns>
        private bool ExecuteGetTabStyles()
        {
            // Listing, saving and deleting tab styles all demand this authorization first; a
            // missing Authorization object is refused the same way as a denied one.
            if ((_context.Authorization == null) || (!_context.Authorization.IsAccessible("properties", "tabStyles")))
            {
                SetException("error.unauthorizedQuery");
                return false;
            }

            ITabStyleCollection collection = TabStyleFactory.GetCollection(_context);
            if (collection == null)
            {
                SetException("error.cannotFoundListOfTabStyles");
                return false;
            }

            // The result of IsVerbose() is passed to ToJSON here, whereas save and delete always
            // pass true.
            SetSuccessOutput(collection.ToJSON(IsVerbose()), false);
            return true;
        }

        /// <summary>
        /// Save a tab style
        /// </summary>
        /// <returns>true if all is ok else false</returns>
        private bool ExecuteSaveTabStyle()
        {
            if ((_context.Authorization == null) || (!_context.Authorization.IsAccessible("properties", "tabStyles")))
            {
                SetException("error.unauthorizedQuery");
                return false;
            }

            //check if update
            int tabStyleId = 0;
            // A missing id leaves tabStyleId at 0, and an explicit id of 0 does the same; both
            // lead to the id-less factory call below. A non-numeric id is rejected.
            if (_request.Contains(ParamId))
            {
                string value = _request[ParamId].ToString();
                if (MelveZo.MathUsefull.IsNumber(value))
                {
                    tabStyleId = Converter.ToInt(value);
                }
                else
                {
                    SetException("error.invalidTabStyleId");
                    return false;
                }
            }

            ITabStyle tabStyle;
            if (tabStyleId != 0)
            {
                tabStyle = TabStyleFactory.GetTabStyle(_context, tabStyleId);
                if (tabStyle == null)
                {
                    SetException("error.cannotFoundSpecifyTabStyle");
                    return false;
                }

                // A returned object with Id 0 is treated as not found, so an unknown id does not
                // fall through to the new-style path.
                if (tabStyle.Id == 0)
                {
                    SetException("error.cannotFoundSpecifyTabStyle");
                    return false;
                }
            }
            else
            {
                tabStyle = TabStyleFactory.GetTabStyle(_context);
            }

            // ApplyTo is set to 1 on every save, for new and existing styles alike, replacing
            // whatever value was there.
            tabStyle.ApplyTo = 1;

            // Name and definition are changed only when sent, so an update may change either one
            // and keep the other.
            if (_request.Contains(ParamName))
            {
                tabStyle.Name = _request[ParamName].ToString();
            }

            // The definition comes from the file uploaded under the definition parameter; a file
            // part with an empty file name is ignored and the definition is left as it was.
            if ((_request.Files != null) && (_request.Files.Count > 0) && (_request.Files[ParamDefinition] != null))
            {
                HttpPostedFile file = _request.Files[ParamDefinition];

                // Only names ending in .less or .css are accepted; the EndsWith comparison is
                // case-sensitive, so a name ending in .CSS is refused.
                if (file.FileName != "")
                {
                    //check the file extension
                    if ((!file.FileName.EndsWith(".less")) && (!file.FileName.EndsWith(".css")))
                    {
                        SetException("error.invalidFileExtension");
                        return false;
                    }

                    // A null file content is stored as an empty definition, replacing the previous
                    // one.
                    string definition = GetFileContent(file) ?? "";
                    tabStyle.Definition = definition;
                }
            }

            // On success the saved style is returned in its verbose form; on failure the message
            // of the style's LastException is reported.
            if (tabStyle.Save())
            {
                SetSuccessOutput(tabStyle.ToJSON(true), false);
                return true;
            }

            SetException(tabStyle.LastException.Message);
            return false;
        }

        /// <summary>
        /// Delete a tab style
        /// </summary>
        /// <returns>true if all is ok else false</returns>
        private bool ExecuteDeleteTabStyle()
        {
            if ((_context.Authorization == null) || (!_context.Authorization.IsAccessible("properties", "tabStyles")))
            {
                SetException("error.unauthorizedQuery");
                return false;
            }

            int tabStyleId = 0;
            if (_request.Contains(ParamId))
            {
                string value = _request[ParamId].ToString();
                if (MelveZo.MathUsefull.IsNumber(value))
                {
                    tabStyleId = Converter.ToInt(value);
                }
                else
                {
                    SetException("error.invalidTabStyleId");
                    return false;
                }
            }

            // Delete needs an explicit non-zero id; a missing id reaches this check as 0.
            if (tabStyleId == 0)
            {
                SetException("error.cannotFoundSpecifyTabStyle");
                return false;
            }

            ITabStyle tabStyle = TabStyleFactory.GetTabStyle(_context, tabStyleId);
            if (tabStyle == null)
            {
                SetException("error.cannotFoundSpecifyTabStyle");
                return false;
            }

            if (tabStyle.Id == 0)
            {
                SetException("error.cannotFoundSpecifyTabStyle");
                return false;
            }

            // On success the deleted style is still serialized into the answer.
            bool ok = tabStyle.Delete();

            if (ok)
            {
                SetSuccessOutput(tabStyle.ToJSON(true), false);
                return true;
            }

            SetException(tabStyle.LastException.Message);
            return false;
        }
        #endregion

        #region user infos
        /// <summary>
        /// Execute the get user info action
        /// </summary>
        /// <returns>true if all is ok else false</returns>
        private bool ExecuteGetUserInfo()
        {
            // A missing user is reported with the authenticity token message rather than a
            // not-found message.
            if (_context.User == null)
            {
                SetException("error.invalidAuthenticityToken");
                return false;
            }

            SetSuccessOutput(_context.User.ToJSON(), false);

            return true;
        }
        #endregion
        #endregion
    }
}
