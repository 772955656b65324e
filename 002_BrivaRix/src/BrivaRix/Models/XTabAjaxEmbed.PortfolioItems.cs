/*
 * Handles the portfolio actions of an AJAX request, in two groups: portfolio items (save, delete,
 * reorder) and portfolio links (list layouts, read, list, save). Each Execute method checks the
 * caller's permissions, reads parameters from _request, and resolves the target object through
 * PortfolioFactory. It scopes that object to the current survey, applies the changes and stores
 * them. A failure is reported through SetException with an error key and a false return. On
 * success the result goes out through SetSuccessOutput as JSON. GetPortfolioItem and
 * GetPortfolioLink are the shared resolvers: they return null after setting the exception, so
 * callers only need to return false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using VelsaTix.Analysis.RawData;
using VelsaTix.Analysis.XTab;
using VelsaTix.Assets;
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using VelsaTix.DataAccessLayer.Schemas;
using VelsaTix.Security;
using VelsaTix.Security.XSS;
using VelsaTix.Survey;
using VelsaTix.Survey.Scripting;
using VelsaTix.Survey.UserData;

namespace BrivaRix.Models
{
    public partial class XTabAjaxEmbed : IExceptionnable
    { 
        /// <summary>
        /// Resolves the item named by the request, or prepares a new one, from three item
        /// parameters and an optional portfolio parameter. An id leads to a factory lookup. A name
        /// alone is searched among the resolved portfolio's items. Items from another survey are
        /// reported as not found. An item whose Id is 0 is treated as not yet stored: it is bound
        /// to the resolved portfolio and survey, and it is rejected if no stored portfolio is
        /// known.
        /// </summary>
        private IPortfolioItem GetPortfolioItem()
        {
            // -1 means no id was given, which makes the lookup below fall back to the name.
            int id = -1;
            string itemName = string.Empty;
            // The generic item parameter is read as an id when it is numeric and as a name
            // otherwise. The dedicated name and id parameters that follow overwrite whichever
            // value it set.
            if (_request.Contains(ParamPortfolioItem))
            {
                if (MelveZo.MathUsefull.IsNumber(_request[ParamPortfolioItem].ToString()))
                {
                    id = Converter.ToInt(_request[ParamPortfolioItem].ToString());
                }
                else
                {
                    itemName = _request[ParamPortfolioItem].ToString();
                }
            }

            if (_request.Contains(ParamName))
            {
                itemName = _request[ParamName].ToString();
            }

            // Unlike the generic parameter, a non-numeric explicit id is an error rather than a
            // name. For example, "abc" stops resolution with error.invalidPortfolioItemId.
            if (_request.Contains(ParamId))
            {
                string tmp = _request[ParamId].ToString();
                if (MelveZo.MathUsefull.IsNumber(tmp))
                {
                    id = Converter.ToInt(tmp);
                }
                else
                {
                    SetException("error.invalidPortfolioItemId");
                    return null;
                }
            }

            string portfolioName = string.Empty;
            IPortfolio portfolio = null;
            if (_request.Contains(ParamPortfolio))
            {
                // In hash form the portfolio is looked up by a numeric id entry. The name entry is
                // kept only for the on-the-fly creation below, because a scalar portfolio
                // parameter never supplies a name.
                if (_request.IsHash(ParamPortfolio))
                {
                    Hashtable portfolioParams = (Hashtable)_request[ParamPortfolio];
                    if (portfolioParams.ContainsKey(ParamId) && MelveZo.MathUsefull.IsNumber(portfolioParams[ParamId].ToString()))
                    {
                        int portfolioId = Converter.ToInt(portfolioParams[ParamId]);
                        portfolio = PortfolioFactory.GetPortfolio(_context, portfolioId);
                    }

                    if (portfolioParams.ContainsKey(ParamName))
                    {
                        portfolioName = portfolioParams[ParamName].ToString();
                    }
                }
                else
                {
                    // A scalar value is turned into a portfolio id by GetId against the portfolios
                    // table. Only a positive result leads to a factory lookup; otherwise portfolio
                    // stays null and the check below reports it.
                    int portfolioId = GetId(Table.Portfolios, _request[ParamPortfolio].ToString());
                    if (portfolioId > 0)
                    {
                        portfolio = PortfolioFactory.GetPortfolio(_context, portfolioId);
                    }
                }

                if (portfolio == null)
                {
                    SetException("error.cannotFoundPortfolio");
                    return null;
                }

                if (portfolio.IsDeleted)
                {
                    SetException("error.portfolioDeleted");
                    return null;
                }

                // A portfolio that resolves with Id 0 is stored first, but only when the request
                // action is savePortfolioItem. It takes the hash name, ApplyTo 1 and the current
                // survey. Other actions carry the Id 0 portfolio on to the checks further down.
                if (portfolio.Id == 0 && _request[ParamAction].ToString() == "savePortfolioItem") // Create portfolio on the fly...
                {
                    portfolio.Name = portfolioName;
                    portfolio.ApplyTo = 1;
                    portfolio.SurveyId = _context.Survey.Id;

                    if (!portfolio.Save())
                    {
                        SetException(portfolio.LastException.Message);
                        return null;
                    }
                }
            }
            
            IPortfolioItem tmpItem = null;
            // An id always takes precedence over a name. A name search needs a portfolio, so a
            // name without a portfolio parameter fails with error.cannotFoundPortfolio.
            if (id != -1)
            {
                tmpItem = PortfolioFactory.GetPortfolioItem(_context, id);
            }
            else if (itemName != string.Empty)
            {
                if (portfolio != null)
                {
                    // The loop does not stop at the first match, so if several items share the
                    // name, the last one in portfolio order is returned.
                    foreach (IPortfolioItem item in portfolio.Items)
                    {
                        if (item.Name == itemName)
                        {
                            tmpItem = item;
                        }
                    }
                }
                else
                {
                    SetException("error.cannotFoundPortfolio");
                    return null;
                }
            }

            if (tmpItem == null)
            {
                SetException("error.cannotFoundPortfolioItem");
                return null;
            }

            // A stored item from another survey gets the same not-found error as a missing one, so
            // ids outside the current survey cannot be told apart from unknown ids.
            if (tmpItem.Id != 0 && tmpItem.SurveyId != _context.Survey.Id)
            {
                SetException("error.cannotFoundPortfolioItem");
                return null;
            }

            if (tmpItem.Id == 0 && (portfolio == null || portfolio.Id == 0))
            {
                SetException("error.cannotFoundPortfolio");
                return null;
            }

            // A new item takes its portfolio and survey here, before any caller sets other
            // properties or saves it.
            if (tmpItem.Id == 0 && portfolio != null && portfolio.Id != 0)
            {
                tmpItem.PortfolioId = portfolio.Id;
                tmpItem.SurveyId = _context.Survey.Id;
            }
            return tmpItem;
        }


        /// <summary>
        /// Creates or updates a portfolio item from the request and replies with the saved item as
        /// JSON. The type is applied before the definition because the definition branch reads
        /// portfolioItem.Type. Without a type parameter, the item's current type decides which
        /// definition parser runs.
        /// </summary>
        private bool ExecuteSavePortfolioItem()
        {
            // A missing authorization object is rejected like an explicit CannotAccess on the
            // portfolios permission.
            if (_context.Authorization == null || _context.Authorization.GetPermission("portfolios") == VelsaTix.User.AuthorizationFactory.CannotAccess)
            {
                SetException("error.unauthorizedQuery");
                return false;
            }
            IPortfolioItem portfolioItem = GetPortfolioItem();
            if (portfolioItem == null)
            {
                return false;
            }
            // The definition context is created before the definitions are parsed so that
            // temporary sub-populations can be registered on it. It is then handed to Save.
            IXTabDefinitionContext tmpXtabDefinitionContext = XTabFactory.GetDefinitionContext(_context);

            // The name parameter has two roles here. When no id is given, GetPortfolioItem already
            // used it to find the item, and here it is written back as the item's name.
            if (_request.Contains(ParamName))
            {
                portfolioItem.Name = _request[ParamName].ToString();
            }

            if (_request.Contains(ParamType))
            {
                string tmp = _request[ParamType].ToString();
                if (MelveZo.MathUsefull.IsNumber(tmp))
                {
                    int tmpInt = Converter.ToInt(tmp);
                    // Numeric types map 1 to CrossTab, 3 to RawData and 0 to SectionPage. Any
                    // other number, 2 for example, fails with error.unsupportedType and leaves the
                    // item unsaved.
                    switch (tmpInt)
                    {
                        case 1:
                            portfolioItem.Type = ePortfolioItemType.CrossTab;
                            break;
                        case 3:
                            portfolioItem.Type = ePortfolioItemType.RawData;
                            break;
                        case 0:
                            portfolioItem.Type = ePortfolioItemType.SectionPage;
                            break;
                        default:
                            SetException("error.unsupportedType");
                            return false;
                    }
                }
                else
                {
                    // Text types are compared case-insensitively, so "XTab", "xtab" and "XTAB" all
                    // select CrossTab.
                    switch (tmp.ToLowerInvariant())
                    {
                        case "xtab":
                            portfolioItem.Type = ePortfolioItemType.CrossTab;
                            break;
                        case "rawdata":
                            portfolioItem.Type = ePortfolioItemType.RawData;
                            break;
                        case "sectionpage":
                            portfolioItem.Type = ePortfolioItemType.SectionPage;
                            break;
                        default:
                            SetException("error.unsupportedType");
                            return false;
                    }
                }
            }

            if (_request.Contains(ParamDefinition))
            {
                // Supplying a definition switches these five loading options to Static on the
                // item, whatever type is being saved.
                portfolioItem.LoadingOptions["XTabSettings"] = ePortfolioItemLoadingType.Static;
                portfolioItem.LoadingOptions["TabStyle"] = ePortfolioItemLoadingType.Static;
                portfolioItem.LoadingOptions["ChartTemplate"] = ePortfolioItemLoadingType.Static;
                portfolioItem.LoadingOptions["SubPopulation"] = ePortfolioItemLoadingType.Static;
                portfolioItem.LoadingOptions["CalculatedQuestion"] = ePortfolioItemLoadingType.Static;

                // The request definition is flattened before any of the type-specific readers run.
                _request.FlattenDefinition();
                if (portfolioItem.Type == ePortfolioItemType.CrossTab)
                {
                    // GetXTabDefinition is called with true. When it returns null, the method
                    // returns false without setting its own error, relying on the exception
                    // already set by GetXTabDefinition.
                    IXTabDefinition xtabDefinition = GetXTabDefinition(true);
                    if (xtabDefinition == null)
                    {
                        return false;
                    }
                    portfolioItem.Definition = xtabDefinition;
                }
                if (portfolioItem.Type == ePortfolioItemType.RawData)
                {
                    IRawDataDefinition rawDataDefinition = GetRawDataDefinition();
                    if (rawDataDefinition == null)
                    {
                        return false;
                    }
                    portfolioItem.RawDataDefinition = rawDataDefinition;
                }
                if (portfolioItem.Type == ePortfolioItemType.SectionPage)
                {
                    if (_request.Contains(ParamDefinition))
                    {
                        // Section-page content arrives HTML-encoded. It is decoded first and then
                        // passed through RequestCleaner before being stored.
                        portfolioItem.SectionPageContent = RequestCleaner.Clean(Server.HtmlDecode(_request[ParamDefinition].ToString()));
                    }
                }
                

                // Sub-populations held in _tempSubPops are added to the definition context before
                // the context is handed to Save.
                if (_tempSubPops != null && _tempSubPops.Count > 0)
                {
                    foreach (ISubPopulation subPop in _tempSubPops)
                    {
                        tmpXtabDefinitionContext.AddSubPopulation(subPop);
                    }
                }
            }

            // Save receives the definition context. On failure, the item's LastException message
            // becomes the response error.
            bool res = portfolioItem.Save(tmpXtabDefinitionContext);

            if (res)
            {
                // The response settings are built the same way here and in
                // ExecuteDeletePortfolioItem, so both actions reply with the same JSON shape for
                // an item.
                JSONQuestionSettings questionSettings = new JSONQuestionSettings(_syvonixScriptAdaptor, true, false, false)
                                                        {
                                                            ShowProperties = true
                                                        };

                JSONPortfolioSettings portfolioOption = new JSONPortfolioSettings(true, false, questionSettings, GetJsonxTabSettings(), GetRawDataSettings());
                SetSuccessOutput(portfolioItem.ToJSON(portfolioOption));
                return true;
            }

            SetException(portfolioItem.LastException.Message);
            return false;
        }

        /// <summary>
        /// Deletes the resolved item and echoes it back as JSON. The same permission check and
        /// GetPortfolioItem resolution rules as for save apply, including the survey scoping.
        /// </summary>
        private bool ExecuteDeletePortfolioItem()
        {
            if (_context.Authorization == null || _context.Authorization.GetPermission("portfolios") == VelsaTix.User.AuthorizationFactory.CannotAccess)
            {
                SetException("error.unauthorizedQuery");
                return false;
            }
            IPortfolioItem portfolioItem = GetPortfolioItem();
            if (portfolioItem == null)
            {
                return false;
            }

            // The item's state after Delete is what gets serialized in the reply.
            bool res = portfolioItem.Delete();

            if (res)
            {
                JSONQuestionSettings questionSettings = new JSONQuestionSettings(_syvonixScriptAdaptor, true, false, false)
                {
                    ShowProperties = true
                };
                
                JSONPortfolioSettings portfolioOption = new JSONPortfolioSettings(true, false, questionSettings, GetJsonxTabSettings(), GetRawDataSettings());
                SetSuccessOutput(portfolioItem.ToJSON(portfolioOption));
                return true;
            }

            SetException(portfolioItem.LastException.Message);
            return false;
        }

        /// <summary>
        /// Moves one or more items of a portfolio before or after a target item and replies with
        /// the portfolio's full item list in its new order. All request parameters are validated
        /// before any lookup happens.
        /// </summary>
        private bool ExecuteMovePortfolioItems()
        {
            if (_context.Authorization == null || _context.Authorization.GetPermission("portfolios") == VelsaTix.User.AuthorizationFactory.CannotAccess)
            {
                SetException("error.unauthorizedQuery");
                return false;
            }
            if (!_request.Contains(ParamPortfolio))
            {
                SetException("error.expectedPortfolioParam");
                return false;
            }
            if (!_request.Contains(ParamItems))
            {
                SetException("error.expectedItemsParam");
                return false;
            }
            if (!_request.IsArray(ParamItems))
            {
                SetException("error.invalidItemsParam");
                return false;
            }
            // Exactly one of the before and after parameters must be present: none and both are
            // rejected with different error keys.
            if (!_request.Contains(ParamBefore) && !_request.Contains(ParamAfter))
            {
                SetException("error.expectedBeforeOrAfterParam");
                return false;
            }
            if (_request.Contains(ParamBefore) && _request.Contains(ParamAfter))
            {
                SetException("error.couldNotContainsBeforeAndAfter");
                return false;
            }

            // Unlike GetPortfolioItem, the portfolio parameter here is always resolved by GetId. A
            // hash form is not accepted, and unsaved or deleted portfolios are refused.
            int portfolioId = GetId(Table.Portfolios, _request[ParamPortfolio].ToString());
            if (portfolioId <= 0)
            {
                SetException("error.cannotFoundPortfolio");
                return false;
            }
            IPortfolio portfolio = PortfolioFactory.GetPortfolio(_context, portfolioId);
            
            if (portfolio == null || portfolio.Id == 0 || portfolio.IsDeleted)
            {
                SetException("error.cannotFoundPortfolio");
                return false;
            }

            // With zero or one item there is nothing to reorder, so the current list is returned
            // as a success without validating the items or the target.
            if (portfolio.Items.Count <= 1)
            {
                SetSuccessOutput(portfolio.Items.ToJSON());
                return true;
            }
            
            ArrayList portfolioItems = (ArrayList)_request[ParamItems];
            List<int> tmpInt = new List<int>();
            // Each entry of the items array is resolved within this portfolio by id or by name.
            // The first one that cannot be found aborts the whole move. The ids are collected in
            // request order for MovePortfolioItems.
            foreach (IPortfolioItem tmpPortfolioItem in portfolioItems.Cast<object>().Select(idOrName => SearchPortfolioItem(portfolio.Items, idOrName)))
            {
                if (tmpPortfolioItem == null)
                {
                    SetException("error.cannotFoundPortfolioItem");
                    return false;
                }
                tmpInt.Add(tmpPortfolioItem.Id);
            }
            
            IPortfolioItem target = null;
            MoveDirection direction = MoveDirection.Before;
            // The keywords firstitem and lastitem are matched case-insensitively against the
            // lowered value. For example, "LastItem" selects the item at index Count - 1. Any
            // other value is searched as an id or a name, using the original, not lowered, request
            // value.
            if (_request.Contains(ParamBefore))
            {
                direction = MoveDirection.Before;
                string tmpString = _request[ParamBefore].ToString().ToLowerInvariant();
                switch (tmpString)
                {
                    case "firstitem":
                        target = portfolio.Items[0];
                        break;
                    case "lastitem":
                        target = portfolio.Items[portfolio.Items.Count - 1];
                        break;
                    default:
                        target = SearchPortfolioItem(portfolio.Items, _request[ParamBefore]);
                        break;
                }
            }
            else if (_request.Contains(ParamAfter))
            {
                direction = MoveDirection.After;
                string tmpString = _request[ParamAfter].ToString().ToLowerInvariant();
                switch (tmpString)
                {
                    case "firstitem":
                        target = portfolio.Items[0];
                        break;
                    case "lastitem":
                        target = portfolio.Items[portfolio.Items.Count - 1];
                        break;
                    default:
                        target = SearchPortfolioItem(portfolio.Items, _request[ParamAfter]);
                        break;
                }
            }

            if (target == null)
            {
                SetException("error.cannotFoundPortfolioItem");
                return false;
            }
            
            // The reorder is done by the portfolio itself. Its LastException message is passed on
            // when it refuses.
            if (!portfolio.MovePortfolioItems(tmpInt, direction, target))
            {
                SetException(portfolio.LastException.Message);
                return false;                
            }

            SetSuccessOutput(portfolio.Items.ToJSON());
            return true;
        }

        /// <summary>
        /// Finds an item in the collection by id or name and returns the first one matching either.
        /// A non-numeric value keeps id at -1 and only its name can match. A numeric value can
        /// match either way: for example, 12 matches an item with Id 12 or one named "12".
        /// </summary>
        private IPortfolioItem SearchPortfolioItem(IBasicList<IPortfolioItem> collection, object idOrName)
        {
            int id = -1;
            string name = idOrName.ToString();
            if (IsNumber(idOrName))
            {
                // The unboxing cast requires a numeric entry to be boxed as a double. The double
                // is then rounded to int by Convert.ToInt32.
                id = Convert.ToInt32((double)idOrName);
            }
            
            foreach (IPortfolioItem tmpItem in collection)
            {
                if (tmpItem.Id == id || tmpItem.Name == name)
                {
                    return tmpItem;
                }
            }
            return null;
        }



        /// <summary>
        /// Returns every portfolio-link layout as JSON to callers holding the portfolios
        /// permission. A null collection is reported as error.unhandleError.
        /// </summary>
        private bool ExecuteGetPortfolioLinkLayouts()
        {
            if (_context.Authorization == null || _context.Authorization.GetPermission("portfolios") == VelsaTix.User.AuthorizationFactory.CannotAccess)
            {
                SetException("error.unauthorizedQuery");
                return false;
            }
            IPortfolioLinkLayoutCollection portfolioLinkLayouts = PortfolioFactory.GetLayoutCollection(_context);

            if (portfolioLinkLayouts == null)
            {
                SetException("error.unhandleError");
                return false;
            }

            SetSuccessOutput(portfolioLinkLayouts.ToJSON());
            return true;
        }

        /// <summary>
        /// Resolves the portfolio link a request refers to. A session authenticated through a
        /// portfolio link always gets that link, whatever id the request holds. Other sessions need
        /// the portfolios permission and a numeric id. With createWhenNotExist, id 0 yields a new
        /// unsaved link bound to the current survey. Links from another survey are reported as not
        /// found.
        /// </summary>
        private IPortfolioLink GetPortfolioLink(bool createWhenNotExist = false)
        {
            // The portfolio-link authentication branch returns before the permission check, so it
            // does not depend on _context.Authorization.
            if (_context.Authentication == AuthenticationType.PortfolioLink)
            {
                if (_context.PortfolioLink != null)
                {
                    return _context.PortfolioLink;
                }
                SetException("error.cannotFoundSpecifyPortfolioLink");
                return null;
            }

            if (_context.Authorization == null || _context.Authorization.GetPermission("portfolios") == VelsaTix.User.AuthorizationFactory.CannotAccess)
            {
                SetException("error.unauthorizedQuery");
                return null;
            }
            if (!_request.Contains(ParamId))
            {
                SetException("error.cannotFoundSpecifyPortfolioLink");
                return null;
            }
            int portfolioLinkId;
            string portfolioLinkIdStr = _request[ParamId].ToString();
            if (MelveZo.MathUsefull.IsNumber(portfolioLinkIdStr))
            {
                portfolioLinkId = Converter.ToInt(portfolioLinkIdStr);
            }
            else
            {
                SetException("error.invalidPortfolioLinkId");
                return null;
            }

            // Id 0 means a new link only for callers that allow creation. ExecuteGetPortfolioLink
            // does not, so asking it for id 0 returns error.cannotFoundSpecifyPortfolioLink.
            if (portfolioLinkId == 0)
            {
                if (createWhenNotExist)
                {
                    IPortfolioLink tmp = PortfolioFactory.GetPortfolioLink(_context);
                    tmp.SurveyId = _context.Survey.Id;
                    return tmp;
                }
                SetException("error.cannotFoundSpecifyPortfolioLink");
                return null;
            }

            IPortfolioLink portfolioLink = PortfolioFactory.GetPortfolioLink(_context, portfolioLinkId);
            if (portfolioLink == null)
            {
                SetException("error.cannotFoundSpecifyPortfolioLink");
                return null;
            }
            // An existing link from another survey is reported with the same error as a missing
            // one.
            if (portfolioLink.SurveyId != _context.Survey.Id)
            {
                SetException("error.cannotFoundSpecifyPortfolioLink");
                return null;
            }
            return portfolioLink;
        }

        private bool ExecuteGetPortfolioLink()
        {
            IPortfolioLink portfolioLink = GetPortfolioLink();
            if (portfolioLink == null) return false;

            SetSuccessOutput(portfolioLink.ToJSON());
            return true;
        }

        private bool ExecuteGetPortfolioLinks()
        {
            // Listing links requires both the portfolioLinks and the portfolios permissions.
            // Denial of either one rejects the request.
            if (_context.Authorization == null || _context.Authorization.GetPermission("portfolioLinks") == VelsaTix.User.AuthorizationFactory.CannotAccess || _context.Authorization.GetPermission("portfolios") == VelsaTix.User.AuthorizationFactory.CannotAccess)
            {
                SetException("error.unauthorizedQuery");
                return false;
            }

            IPortfolioLinkCollection portfolioLinks = PortfolioFactory.GetPortfolioLinkCollection(_context);

            if (portfolioLinks == null)
            {
                SetException("error.cannotFoundListOfPortfolioLinks");
                return false;
            }

            SetSuccessOutput(portfolioLinks.ToJSON());
            return true;
        }

        /// <summary>
        /// Creates or updates a portfolio link from the request. Every parameter is optional and
        /// checked in turn; the first invalid one returns false. Changes applied before a failure
        /// stay only on the in-memory object, because nothing is stored until Save at the end.
        /// </summary>
        private bool ExecuteSavePortfolioLink()
        {
            if (_context.Authorization == null || _context.Authorization.GetPermission("portfolioLinks") == VelsaTix.User.AuthorizationFactory.CannotAccess || _context.Authorization.GetPermission("portfolios") == VelsaTix.User.AuthorizationFactory.CannotAccess)
            {
                SetException("error.unauthorizedQuery");
                return false;
            }
            IPortfolioLink portfolioLink = GetPortfolioLink(true);
            if (portfolioLink == null)
            {
                return false;
            }
            if (_request.Contains(ParamName))
            {
                portfolioLink.Name = _request[ParamName].ToString();
            }
            if (_request.Contains(ParamDescription))
            {
                portfolioLink.Description = _request[ParamDescription].ToString();
            }
            // The portfolio is applied before the default item, so the check that the item belongs
            // to the link's portfolio uses the portfolio from this same request when one was
            // given.
            if (_request.Contains(ParamPortfolio))
            {
                int portfolioId = GetId(Table.Portfolios, _request[ParamPortfolio].ToString());
                if (portfolioId == 0)
                {
                    SetException("error.cannotFoundPortfolio");
                    return false;
                }
                IPortfolio portfolio = PortfolioFactory.GetPortfolio(_context, portfolioId);
                if (portfolio == null || portfolio.Id != portfolioId || portfolio.IsDeleted)
                {
                    SetException("error.cannotFoundPortfolio");
                    return false;
                }
                portfolioLink.PortfolioId = portfolio.Id;
            }
            if (_request.Contains(ParamDefaultPortfolioItem))
            {
                int portfolioItemId = GetId(Table.PortfolioItems, _request[ParamDefaultPortfolioItem].ToString());
                if (portfolioItemId == 0)
                {
                    SetException("error.cannotFoundPortfolioItem");
                    return false;
                }
                IPortfolioItem portfolioItem = PortfolioFactory.GetPortfolioItem(_context, portfolioItemId);
                if (portfolioItem == null || portfolioItem.Id != portfolioItemId || portfolioItem.IsDeleted)
                {
                    SetException("error.cannotFoundPortfolioItem");
                    return false;
                }

                // A default item must belong to the link's portfolio. For example, an item of
                // portfolio 5 is refused with error.invalidPortfolioItemId when the link points to
                // portfolio 7.
                if (portfolioItem.PortfolioId != portfolioLink.PortfolioId)
                {
                    SetException("error.invalidPortfolioItemId");
                    return false;
                }
                portfolioLink.DefaultPortfolioItemId = portfolioItem.Id;
            }
            if (_request.Contains(ParamLinkId))
            {
                string linkid = _request[ParamLinkId].ToString();
                // A link id must be 3 to 25 characters long and contain only letters, digits and
                // hyphens. Because the pattern ignores case, "Sales-2" passes, while "ab" or "my
                // link" fail.
                if (linkid.Length > 25 || linkid.Length < 3)
                {
                    SetException("error.invalidPortfolioLinkIdFormat");
                    return false;
                }
                Regex fileTest = new Regex(@"^([a-z0-9-]+)$", RegexOptions.IgnoreCase);
                if (!fileTest.IsMatch(linkid))
                {
                    SetException("error.invalidPortfolioLinkIdFormat");
                    return false;
                }
                portfolioLink.LinkId = linkid;
            }
            if (_request.Contains(ParamExpireAt))
            {
                // The literal "0" stores 0. Any other value must parse as an ISO date and is
                // stored as an OLE Automation date, a count of days since 1899-12-30. For example,
                // 2000-01-01 becomes 36526.
                if (_request[ParamExpireAt].ToString() == "0")
                {
                    portfolioLink.ExpireAt = 0;
                }
                else
                {
                    DateTime tmp;
                    if (Converter.TryFromIsoDate(_request[ParamExpireAt].ToString(), out tmp))
                    {
                        portfolioLink.ExpireAt = tmp.ToOADate();
                    }
                    else
                    {
                        SetException("error.invalidDateFormat");
                        return false;
                    }
                }
            }
            
            // The layout and the theme are each resolved by GetId and then through the factory. A
            // zero id, a mismatched id or a deleted record is reported under the matching
            // not-found key.
            if (_request.Contains(ParamLayout))
            {
                int layoutId = GetId(Table.PortfolioLinksLayouts, _request[ParamLayout].ToString());
                if (layoutId == 0)
                {
                    SetException("error.cannotFoundLayout");
                    return false;
                }
                IPortfolioLinkLayout layout = PortfolioFactory.GetLayout(_context, layoutId);
                if (layout == null || layout.Id != layoutId || layout.IsDeleted)
                {
                    SetException("error.cannotFoundLayout");
                    return false;
                }
                portfolioLink.LayoutId = layout.Id;
            }
            if (_request.Contains(ParamTheme))
            {
                int themeId = GetId(Table.PortfolioLinksThemes, _request[ParamTheme].ToString());
                if (themeId == 0)
                {
                    SetException("error.cannotFoundTheme");
                    return false;
                }
                IPortfolioLinkTheme theme = PortfolioFactory.GetTheme(_context, themeId);
                if (theme == null || theme.Id != themeId || theme.IsDeleted)
                {
                    SetException("error.cannotFoundTheme");
                    return false;
                }
                portfolioLink.ThemeId = theme.Id;
            }
            // The remaining settings are applied by helpers in a fixed order: resources,
            // sub-population, level, waves, then the profile rows, columns and edges. Each helper
            // sets its own exception, and the first one to return false stops the save.
            if (!SetPortfolioLinkResources(portfolioLink))
            {
                return false;
            }
            if (!SetPortfolioLinkSubPopulationEntity(portfolioLink))
            {
                return false;
            }

            if (!SetPortfolioLinkLevelEntity(portfolioLink))
            {
                return false;
            }

            if (!SetPortfolioLinkWavesEntity(portfolioLink))
            {
                return false;
            }

            if (!SetPortfolioLinkProfileEntity(portfolioLink, ParamProfileRows))
            {
                return false;
            }

            if (!SetPortfolioLinkProfileEntity(portfolioLink, ParamProfileColumns))
            {
                return false;
            }

            if (!SetPortfolioLinkProfileEntity(portfolioLink, ParamProfileEdges))
            {
                return false;
            }

            // Only now is the link stored. On success it is echoed back as JSON; otherwise its
            // LastException message becomes the error.
            if (portfolioLink.Save())
            {
                SetSuccessOutput(portfolioLink.ToJSON());
                return true;
            }
            SetException(portfolioLink.LastException.Message);
            return false;
        }

        /// <summary>
        /// Replaces the link's resources with those in the resources hash. If the parameter is
        /// absent or not a hash, nothing changes and the method reports success. When a hash is
        /// given, the existing list is cleared first, so the request must carry every resource to
        /// keep.
        /// </summary>
        private bool SetPortfolioLinkResources(IPortfolioLink portfolioLink)
        {
            if (!_request.Contains(ParamResources) || !_request.IsHash(ParamResources))
            {
                return true;
            }
            // Clearing happens before validation, so a failure partway through leaves a partly
            // rebuilt list on the link. ExecuteSavePortfolioLink then returns without saving it.
            portfolioLink.Resources.Clear();

            Hashtable request = (Hashtable)_request[ParamResources];

            foreach (string key in request.Keys)
            {
                // The format check runs before the key check, so an entry that is not a hash fails
                // the whole call even when its key would otherwise be skipped.
                if (!IsHash(request[key]))
                {
                    SetException("error.invalidPortfolioResourceFormat");
                    return false;
                }

                // Keys that PortfolioLinkResourceKeys does not accept are skipped silently instead
                // of being rejected.
                if (!PortfolioLinkResourceKeys.IsAvailableKey(key))
                {
                    continue;
                }

                Hashtable tmpResourceContainer = (Hashtable)request[key];
                IPortfolioLinkResource tmpResource = PortfolioFactory.GetPortfolioLinkResource(_context);
                tmpResource.Key = key;
                // For keys that need a resource id, the entry must hold a numeric resource
                // parameter naming an existing resource that is not deleted. Each case has its own
                // error key.
                if (PortfolioLinkResourceKeys.IsRequireResourceId(key))
                {
                    if (!tmpResourceContainer.ContainsKey(ParamResource))
                    {
                        SetException("error.expectedResourceParam");
                        return false;
                    }

                    if (!IsNumber(tmpResourceContainer[ParamResource]))
                    {
                        SetException("error.invalidResourceParam");
                        return false;
                    }
                    // As in SearchPortfolioItem, the numeric value must be boxed as a double for
                    // this cast.
                    int resourceId = Convert.ToInt32((double)tmpResourceContainer[ParamResource]);
                    IResource resource = ResourceFactory.GetResource(_context, resourceId);
                    if (resource == null || resource.Id == 0 || resource.IsDeleted)
                    {
                        SetException("error.cannotFoundResource");
                        return false;
                    }

                    tmpResource.ResourceId = resource.Id;
                }

                if (tmpResourceContainer.ContainsKey(ParamTitle))
                {
                    tmpResource.Title = tmpResourceContainer[ParamTitle].ToString();
                }

                // The action parameter carries the resource's action string. Only keys that
                // require a URL format have it validated before it is stored; other keys store it
                // as given.
                if (tmpResourceContainer.ContainsKey(ParamAction))
                {
                    string url = tmpResourceContainer[ParamAction].ToString();
                    if (PortfolioLinkResourceKeys.IsRequireUrlFormatAction(key))
                    {
                        Uri uriCheck;
                        // Relative URLs are accepted as well as absolute http or https ones. The original string
                        // must be well formed, so for example unescaped spaces fail the check.
                        if (!Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out uriCheck) || !uriCheck.IsWellFormedOriginalString()
                            || (uriCheck.IsAbsoluteUri && uriCheck.Scheme != Uri.UriSchemeHttp && uriCheck.Scheme != Uri.UriSchemeHttps))
                        {
                            SetException("error.invalidUrlFormat");
                            return false;
                        }
                    }

                    tmpResource.Action = url;
                }
                portfolioLink.Resources.Add(tmpResource);
            }
            return true;
        }
    }
}
