/*
 * Handles the portfolio, portfolio-link, resource and question-search requests of XTabAjaxEmbed.
 * Each Execute method checks _context.Authorization where it does so, reads parameters from
 * _request, loads or creates an object through a factory, and reports through SetSuccessOutput or
 * SetException. It returns true on success and false on failure. The SetPortfolioLink*Entity
 * helpers copy sub-population, wave, level and profile settings from hashtable request parameters
 * onto an IPortfolioLink, checking each id against the current survey's data. GetPortfolio
 * resolves the target portfolio from the authentication type, from the cached _portfolio and
 * _portfolioItem fields, or from id and name parameters.
 */
namespace BrivaRix.Models
{
    using VelsaTix.Assets;
    using VelsaTix.Core;
    using VelsaTix.DataAccessLayer;
    using VelsaTix.DataAccessLayer.Schemas;
    using VelsaTix.Survey;
    using VelsaTix.Survey.UserData;
    using System;
    using System.Collections;
    using System.Linq;
    using System.Text.RegularExpressions;
    using VelsaTix.Survey.Scripting;
    using static MelveZo.ConverterExtensions;

    public partial class XTabAjaxEmbed : IExceptionnable
    {
		#region Property Portfolio

		/// <summary>
		/// Returns true without touching the entity when the sub-population parameter is absent.
		/// Each invalid part sets an exception and returns false, but settings already written to
		/// portfolioLink before the failing part stay in place.
		/// </summary>
		private bool SetPortfolioLinkSubPopulationEntity(IPortfolioLink portfolioLink)
		{
			if (!_request.Contains(ParamSubPopulation))
			{
				return true;
			}
			if (!IsHash(_request[ParamSubPopulation]))
			{
				this.SetException("error.invalidSubPopulationObject");
				return false;
			}

			var args = (Hashtable)_request[ParamSubPopulation];

			if (args.ContainsKey("defaultEntity"))
			{
				if (!IsNumber(args["defaultEntity"]))
				{
					this.SetException("error.cannotFoundSpecifySubPopulation");
					return false;
				}
				// Hashtable numbers are unboxed as double before conversion. Convert.ToInt32
				// rounds, so 3.6 becomes 4 rather than being truncated to 3.
				var sbId = Convert.ToInt32((double)args["defaultEntity"]);
				switch (sbId)
				{
					// The values -9999 and -1 are stored as given with no lookup. Any other id
					// must name an existing, non-deleted sub-population whose SurveyId equals the
					// link's SurveyId.
					case -9999:
						portfolioLink.SubPopulationEntity.DefaultId = -9999;
						break;
					case -1:
						portfolioLink.SubPopulationEntity.DefaultId = -1;
						break;
					default:
						var itemSb = SubPopulationFactory.GetSubPopulation(_context, sbId);
						if (itemSb == null || itemSb.Id == 0 || itemSb.IsDeleted || itemSb.SurveyId != portfolioLink.SurveyId)
						{
							this.SetException("error.cannotFoundSpecifySubPopulation");
							return false;
						}
						portfolioLink.SubPopulationEntity.DefaultId = itemSb.Id;
						break;
				}
			}

			if (args.ContainsKey("visibility"))
			{
				if (!IsNumber(args["visibility"]))
				{
					this.SetException("error.invalidSubPopulationObject");
					return false;
				}
				var visibility = Convert.ToInt32((double)args["visibility"]);
				// Only 0, 1 and 2 are cast onto ePortfolioLinkEntityVisibility; for example, 3 or
				// -1 fails with invalidSubPopulationObject.
				if (visibility < 0 || visibility > 2)
				{
					this.SetException("error.invalidSubPopulationObject");
					return false;
				}
				portfolioLink.SubPopulationEntity.Visibility = (ePortfolioLinkEntityVisibility)visibility;
			}
            if (args.ContainsKey("selectionMode"))
            {
                if (!IsNumber(args["selectionMode"]))
                {
                    this.SetException("error.invalidSubPopulationObject");
                    return false;
                }
                var selectionMode = Convert.ToInt32((double)args["selectionMode"]);
                // Selection mode accepts only 0 or 1; any other number is rejected before the
                // cast.
                if (selectionMode != 0 && selectionMode != 1)
                {
                    this.SetException("error.invalidSubPopulationObject");
                    return false;
                }
                portfolioLink.SubPopulationEntity.SelectionMode = (ePortfolioLinkEntitySelectionMode)selectionMode;
            }

			// Checks the visibility just set or, if none was sent, the one already stored. Under
			// any other visibility, allowedEntities is ignored and the existing AllowedIds stay
			// unchanged.
			if (portfolioLink.SubPopulationEntity.Visibility == ePortfolioLinkEntityVisibility.SpecifiedOrProfiles)
			{
				if (args.ContainsKey("allowedEntities"))
				{
					// The list is cleared as soon as the key exists. A non-array value or an empty
					// array therefore leaves AllowedIds empty, and non-numeric items are skipped
					// silently.
					portfolioLink.SubPopulationEntity.AllowedIds.Clear();
					if (IsArray(args["allowedEntities"]))
					{
						var items = (ArrayList)args["allowedEntities"];
						foreach (var sbId in items.Cast<object>().Where(item => IsNumber(item)).Select(item => Convert.ToInt32((double)item)))
						{
							// -1 is kept without a lookup. A single unknown id aborts the request,
							// leaving AllowedIds holding only the ids accepted before it.
							if (sbId == -1)
							{
								portfolioLink.SubPopulationEntity.AllowedIds.Add(sbId);
								continue;
							}
							var sb = SubPopulationFactory.GetSubPopulation(_context, sbId);
							if (sb == null || sb.Id == 0 || sb.IsDeleted || sb.SurveyId != portfolioLink.SurveyId)
							{
								this.SetException("error.cannotFoundSpecifySubPopulation");
								return false;
							}
							portfolioLink.SubPopulationEntity.AllowedIds.Add(sbId);
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Applies the optional waves hashtable to WavesEntity. The survey's wave collection is
		/// loaded before any argument is read, because every default and allowed id is filtered
		/// through waves.Contains.
		/// </summary>
		private bool SetPortfolioLinkWavesEntity(IPortfolioLink portfolioLink)
		{
			if (!_request.Contains(ParamWaves))
			{
				return true;
			}
			if (!IsHash(_request[ParamWaves]))
			{
				this.SetException("error.invalidWavesObject");
				return false;
			}
			var waves = WaveFactory.GetCollection(_context);
			if (waves == null)
			{
				this.SetException("error.cannotFoundListOfWaves");
				return false;
			}
			var args = (Hashtable)_request[ParamWaves];

			if (args.ContainsKey("defaultEntities"))
			{
				ArrayList items = new ArrayList();
				// A lone number is wrapped into a one-item list, so a single value and an array
				// both go through the same loop below.
				if (IsNumber(args["defaultEntities"]))
				{
					items.Add(args["defaultEntities"]);
				}
				else if (IsArray(args["defaultEntities"]))
				{
					items = (ArrayList)args["defaultEntities"];
				}
				else
				{
					this.SetException("error.invalidWavesObject");
					return false;
				}
				// Unlike sub-populations, unknown or non-numeric wave ids are dropped silently
				// rather than failing the request.
				portfolioLink.WavesEntity.DefaultIds.Clear();
				foreach (object hWaveId in items)
				{
					if (!IsNumber(hWaveId)) continue;
					var waveId = Convert.ToInt32((double)hWaveId);
					// -9999 empties the list and ends the loop. For example, [5, -9999, 7] yields
					// no default waves, whatever comes before or after it.
					if (waveId == -9999)
					{
						portfolioLink.WavesEntity.DefaultIds.Clear();
						break;
					}
					if (waves.Contains(waveId))
					{
						portfolioLink.WavesEntity.DefaultIds.Add(waveId);
					}
				}
			}

			if (args.ContainsKey("visibility"))
			{
				if (!IsNumber(args["visibility"]))
				{
					this.SetException("error.invalidWavesObject");
					return false;
				}
				var visibility = Convert.ToInt32((double)args["visibility"]);
				// Wave visibility uses the same 0 to 2 range as the other entities.
				if (visibility < 0 || visibility > 2)
				{
					this.SetException("error.invalidWavesObject");
					return false;
				}
				portfolioLink.WavesEntity.Visibility = (ePortfolioLinkEntityVisibility)visibility;
			}

			if (portfolioLink.WavesEntity.Visibility == ePortfolioLinkEntityVisibility.SpecifiedOrProfiles)
			{
				if (args.ContainsKey("allowedEntities"))
				{
					portfolioLink.WavesEntity.AllowedIds.Clear();
					if (IsArray(args["allowedEntities"]))
					{
						var items = (ArrayList)args["allowedEntities"];
						// Allowed wave ids are silently filtered to those present in the survey's
						// wave collection. Unknown ids simply vanish, and no error is raised.
						foreach (var wave in items.Cast<object>().Where(item => IsNumber(item)).Select(item => Convert.ToInt32((double)item)).Where(id => waves.Contains(id)))
						{
							portfolioLink.WavesEntity.AllowedIds.Add(wave);
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Applies the optional level hashtable to LevelEntity. The survey's loop levels are loaded
		/// once, up front, and each allowed id is checked against them by a linear scan.
		/// </summary>
		private bool SetPortfolioLinkLevelEntity(IPortfolioLink portfolioLink)
		{
			if (!_request.Contains(ParamLevel))
			{
				return true;
			}
			if (!IsHash(_request[ParamLevel]))
			{
				this.SetException("error.invalidLevelObject");
				return false;
			}

			var args = (Hashtable)_request[ParamLevel];
			var surveyLoopLevelsCollection = LoopLevelFactory.GetCollection(_context);

			if (args.ContainsKey("visibility"))
			{
				if (!IsNumber(args["visibility"]))
				{
					this.SetException("error.invalidLevelObject");
					return false;
				}
				var levelVisibility = Convert.ToInt32((double)args["visibility"]);
				if (levelVisibility < 0 || levelVisibility > 2)
				{
					this.SetException("error.invalidLevelObject");
					return false;
				}
				portfolioLink.LevelEntity.Visibility = (ePortfolioLinkEntityVisibility)levelVisibility;
			}

			if (portfolioLink.LevelEntity.Visibility == ePortfolioLinkEntityVisibility.SpecifiedOrProfiles)
			{
				if (args.ContainsKey("allowedEntities"))
				{
					portfolioLink.LevelEntity.AllowedIds.Clear();
					if (IsArray(args["allowedEntities"]))
					{
						var items = (ArrayList)args["allowedEntities"];
						foreach (var levelId in items.Cast<object>().Where(item => IsNumber(item)).Select(item => Convert.ToInt32((double)item)))
						{
							// Level id 0 is accepted without a lookup. Every other id must equal
							// some level's Id, or the request fails with cannotFoundSpecifyLevel.
							if (levelId == 0)
							{
								portfolioLink.LevelEntity.AllowedIds.Add(levelId);
								continue;
							}
							bool exists = false;
							foreach (ILoopLevel level in surveyLoopLevelsCollection)
							{
								if (level.Id == levelId)
								{
									exists = true;
									break;
								}
							}
							if (!exists)
							{
								this.SetException("error.cannotFoundSpecifyLevel");
								return false;
							}
							portfolioLink.LevelEntity.AllowedIds.Add(levelId);
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// profileName picks which of the three profile entities to edit. A name other than the
		/// rows, columns or edges constant leaves pEntity null and fails.
		/// </summary>
		private bool SetPortfolioLinkProfileEntity(IPortfolioLink portfolioLink, string profileName)
		{
			IPortfolioLinkEntityStandard pEntity = null;
			switch (profileName)
			{
				case ParamProfileRows:
					pEntity = portfolioLink.ProfileRowsEntity;
					break;
				case ParamProfileColumns:
					pEntity = portfolioLink.ProfileColumnsEntity;
					break;
				case ParamProfileEdges:
					pEntity = portfolioLink.ProfileEdgesEntity;
					break;
			}

			if (pEntity == null)
			{
				this.SetException("error.cannotFoundProfile");
				return false;
			}
			// Unlike the other helpers, an absent parameter resets the entity to None visibility
			// with an empty allowed list rather than leaving it unchanged.
			if (!_request.Contains(profileName))
			{
				pEntity.Visibility = ePortfolioLinkEntityVisibility.None;
				pEntity.AllowedIds.Clear();
				return true;
			}
			if (!IsHash(_request[profileName]))
			{
				this.SetException("error.invalidProfileObject");
				return false;
			}

			var args = (Hashtable)_request[profileName];

			if (args.ContainsKey("visibility"))
			{
				if (!IsNumber(args["visibility"]))
				{
					this.SetException("error.invalidProfileObject");
					return false;
				}
				var visibility = Convert.ToInt32((double)args["visibility"]);
				if (visibility < 0 || visibility > 2)
				{
					this.SetException("error.invalidProfileObject");
					return false;
				}
				pEntity.Visibility = (ePortfolioLinkEntityVisibility)visibility;
			}

			// Allowed profiles are processed for any visibility other than None, not only
			// SpecifiedOrProfiles. Each id must load a non-deleted profile whose Id matches; its
			// survey is not compared.
			if (pEntity.Visibility != ePortfolioLinkEntityVisibility.None)
			{
				if (args.ContainsKey("allowedEntities"))
				{
					pEntity.AllowedIds.Clear();
					if (IsArray(args["allowedEntities"]))
					{
						var items = (ArrayList)args["allowedEntities"];
						foreach (var profileId in items.Cast<object>().Where(item => IsNumber(item)).Select(item => Convert.ToInt32((double)item)))
						{
							var profile = ProfileQuestionsFactory.GetProfile(_context, profileId);
							if (profile == null || profile.Id != profileId || profile.IsDeleted)
							{
								this.SetException("error.cannotFoundProfile");
								return false;
							}
							pEntity.AllowedIds.Add(profileId);
						}
					}
				}
			}
			return true;
		}

		private bool ExecuteDeletePortfolioLink()
		{
			// Deleting a link requires both the portfolioLinks and the portfolios permission. A
			// missing Authorization object is treated as no access.
			if (_context.Authorization == null || _context.Authorization.GetPermission("portfolioLinks") == VelsaTix.User.AuthorizationFactory.CannotAccess || _context.Authorization.GetPermission("portfolios") == VelsaTix.User.AuthorizationFactory.CannotAccess)
			{
				this.SetException("error.unauthorizedQuery");
				return false;
			}
			var portfolioLink = this.GetPortfolioLink(false);
			// A null link returns false without setting an exception here.
			if (portfolioLink == null) return false;

			if (portfolioLink.Delete())
			{
				this.SetSuccessOutput(portfolioLink.ToJSON());
				return true;
			}
			this.SetException(portfolioLink.LastException.Message);
			return false;
		}

        /// <summary>
        /// Builds a token option table from either a portfolio item or a portfolio, then an
        /// optional sub-population, and returns PortfolioFactory.GetToken's result as the success
        /// output.
        /// </summary>
        private bool ExecuteGetPortfolioToken()
        {
            var options = new Hashtable();

            // When the portfolio-item parameter is present it takes precedence, and the portfolio
            // itself is never looked up.
            if (_request.Contains(ParamPortfolioItem))
            {
                var portfolioItem = this.GetPortfolioItem();
                if (portfolioItem == null)
                {
                    return false;
                }
                options.Add(ParamPortfolioItem, portfolioItem.Id);
            }
            else
            {
                var portfolio = this.GetPortfolio();
                if (portfolio == null)
                {
                    return false;
                }
                options.Add(ParamPortfolio, portfolio.Id);
            }

            if (_request.Contains(ParamSubPopulation))
            {
                // The sub-population here is a plain id read through ToString, not a hashtable. It
                // must be numeric, positive, exist and belong to the current survey; for example,
                // "0" or "-1" gives invalidSubPopulationId.
                var param = _request[ParamSubPopulation].ToString();
                int subPopulation;
                if (param.IsNumber())
                {
                    subPopulation = param.ToInt();
                }
                else
                {
                    this.SetException("error.invalidSubPopulationId");
                    return false;
                }
                if (subPopulation <= 0)
                {
                    this.SetException("error.invalidSubPopulationId");
                    return false;
                }
                var itemSubPopulation = SubPopulationFactory.GetSubPopulation(_context, subPopulation);
                if (itemSubPopulation == null)
                {
                    this.SetException("error.cannotFoundSpecifySubPopulation");
                    return false;
                }
                if (itemSubPopulation.SurveyId != _context.Survey.Id)
                {
                    this.SetException("error.cannotFoundSpecifySubPopulation");
                    return false;
                }
                options.Add("subpopulation", itemSubPopulation.Id);
            }

            var token = PortfolioFactory.GetToken(options);
            this.SetSuccessOutput(token);
            return true;
        }

	    private bool ExecuteGetPortfolio()
		{
			var portfolio = this.GetPortfolio();
			if (portfolio == null)
			{
				return false;
			}

			// Sessions authenticated by a portfolio or portfolio-item token serialize in
			// token-only mode with the stored _tokenOptions.
			var options = new JSONPortfolioSettings
			              	{
								OnlyWithToken = _context.Authentication == AuthenticationType.PortfolioToken || _context.Authentication == AuthenticationType.PortfolioItemToken,
								TokenOptions = _tokenOptions,
								Verbose = IsVerbose()
			              	};
            
			// Only callers not using a token get question settings with properties shown, built on
			// the script adaptor.
			if ( !options.OnlyWithToken )
			{
				var questionSettings = new JSONQuestionSettings( _syvonixScriptAdaptor, true )
                	{
                		ShowProperties = true
                	};
				options.QuestionSettings = questionSettings;
			}

			this.SetSuccessOutput(portfolio.ToJSON(options));
			return true;
		}

		/// <summary>
		/// The lookup is chosen by authentication type in a fixed order: portfolio link, portfolio
		/// token, portfolio-item token, and finally the id or name parameters. Every failure sets
		/// an exception and returns null.
		/// </summary>
		private IPortfolio GetPortfolio()
		{
			if (_context.Authentication == AuthenticationType.PortfolioLink)
			{
				// In link mode the cached _portfolio is used only while a PortfolioLink is present
				// on the context.
				if (_context.PortfolioLink == null || _portfolio == null)
				{
					this.SetException("error.cannotFoundPortfolio");
					return null;
				}
				return _portfolio;
			}
			IPortfolio portfolio = null;
			if (_context.Authentication == AuthenticationType.PortfolioToken)
			{
				if (_portfolio != null)
				{
					return _portfolio;
				}
				this.SetException("error.cannotFoundPortfolio");
				return null;
			}
			if (_context.Authentication == AuthenticationType.PortfolioItemToken)
			{
				if (_portfolioItem != null)
				{
					// The cached portfolio is reused only when its Id matches the item's
					// PortfolioId. Otherwise the portfolio is loaded by that id and rejected if
					// deleted, and the loaded object is not stored back into _portfolio.
					if (_portfolio == null || _portfolio.Id != _portfolioItem.PortfolioId)
					{
						portfolio = PortfolioFactory.GetPortfolio(_context, _portfolioItem.PortfolioId);
						if (portfolio == null)
						{
							this.SetException("error.cannotFoundPortfolio");
							return null;
						}
						if (portfolio.IsDeleted)
						{
							this.SetException("error.portfolioDeleted");
							return null;
						}
						return portfolio;
					}
					return _portfolio;
				}
				this.SetException("error.cannotFoundPortfolio");
				return null;
			}

			if (_request.Contains(ParamId) || _request.Contains(ParamName))
			{
				var id = string.Empty;
				if (_request.Contains(ParamName)) id = _request[ParamName].ToString();
				// When both parameters are sent, the id wins because it is assigned last.
				if (_request.Contains(ParamId)) id = _request[ParamId].ToString();
				

				var idPortfolio = GetId(Table.Portfolios, id);
				// Only a positive resolved id is looked up. Zero or a negative result falls
				// through to cannotFoundPortfolio, as does a portfolio from another survey.
				if (idPortfolio > 0)
				{
					portfolio = PortfolioFactory.GetPortfolio(_context, idPortfolio);
				}
				if (portfolio == null || portfolio.SurveyId != _context.Survey.Id)
				{
					this.SetException("error.cannotFoundPortfolio");
					return null;
				}
				if (portfolio.IsDeleted)
				{
					this.SetException("error.portfolioDeleted");
					return null;
				}
				return portfolio;
			}
			
            this.SetException("error.expectedIdOrName");
            return null;
		}

		private bool ExecuteGetPortfolios()
		{
			if (_context.Authorization == null || _context.Authorization.GetPermission("portfolios") == VelsaTix.User.AuthorizationFactory.CannotAccess)
			{
				this.SetException("error.unauthorizedQuery");
				return false;
			}
			// A null collection is reported as an error; serialization detail follows the verbose
			// flag.
			var portfolios = PortfolioFactory.GetCollection(_context);
			if (portfolios == null)
			{
				this.SetException("error.cannotFoundListOfPortfolios");
				return false;
			}
			this.SetSuccessOutput(portfolios.ToJSON(IsVerbose()));
			return true;
		}

		private bool ExecuteSavePortfolio()
		{
			if (_context.Authorization == null || _context.Authorization.GetPermission("portfolios") == VelsaTix.User.AuthorizationFactory.CannotAccess)
			{
				this.SetException("error.unauthorizedQuery");
				return false;
			}
			var id = 0;
			if (_request.Contains(ParamId))
			{
				var param = _request[ParamId].ToString();
				// An absent id leaves id at 0, which creates a new portfolio below. A non-numeric
				// id fails instead.
				if (param.IsNumber())
				{
					id = param.ToInt();
				}
				else
				{
					this.SetException("error.invalidPortfolioId");
					return false;
				}
			}
			IPortfolio portfolio;
			if (id != 0)
			{
				portfolio = PortfolioFactory.GetPortfolio(_context, id);
				if (portfolio == null || portfolio.SurveyId != _context.Survey.Id)
				{
					this.SetException("error.cannotFoundPortfolio");
					return false;
				}
			}
			else
			{
				portfolio = PortfolioFactory.GetPortfolio(_context);
			}
			// On every save, ApplyTo is set to 1 and SurveyId to the current survey. The name
			// changes only when the parameter is sent.
			portfolio.ApplyTo = 1;
			portfolio.SurveyId = _context.Survey.Id;
			if (_request.Contains(ParamName))
			{
				portfolio.Name = _request[ParamName].ToString();
			}
			var saved = portfolio.Save();

			if (saved)
			{
				this.SetSuccessOutput(portfolio.ToJSON());
				return true;
			}
			// On a failed save, the message from the portfolio's LastException is reported.
			this.SetException(portfolio.LastException.Message);
			return false;
		}

		private bool ExecuteDeletePortfolio()
		{
			if (_context.Authorization == null || _context.Authorization.GetPermission("portfolios") == VelsaTix.User.AuthorizationFactory.CannotAccess)
			{
				this.SetException("error.unauthorizedQuery");
				return false;
			}
			var id = 0;
			if (_request.Contains(ParamId))
			{
				var param = _request[ParamId].ToString();
				if (param.IsNumber())
				{
					id = param.ToInt();
				}
				else
				{
					this.SetException("error.invalidPortfolioId");
					return false;
				}
			}
			IPortfolio portfolio;
			// Deletion needs a nonzero numeric id. An absent id or 0 gives invalidPortfolioId, and
			// a portfolio from another survey gives cannotFoundPortfolio.
			if (id != 0)
			{
				portfolio = PortfolioFactory.GetPortfolio(_context, id);
				if (portfolio == null || portfolio.SurveyId != _context.Survey.Id)
				{
					this.SetException("error.cannotFoundPortfolio");
					return false;
				}
			}
			else
			{
				this.SetException("error.invalidPortfolioId");
				return false;
			}

			// saved holds the result of Delete; on success the deleted portfolio's JSON is
			// returned.
			var saved = portfolio.Delete();

			if (saved)
			{
				this.SetSuccessOutput(portfolio.ToJSON());
				return true;
			}
			this.SetException(portfolio.LastException.Message);
			return false;
		}

		#endregion

		#region Resources

		private bool ExecuteGetResources()
		{
			// Resource requests are authorized under the permission named by ParamResources.
			if (_context.Authorization == null || _context.Authorization.GetPermission(ParamResources) == VelsaTix.User.AuthorizationFactory.CannotAccess)
			{
				this.SetException("error.unauthorizedQuery");
				return false;
			}
			var resources = ResourceFactory.GetCollection(_context);
			this.SetSuccessOutput(resources.ToJSON());
			return true;
		}

		private bool ExecuteSaveResource()
		{
			if (_context.Authorization == null || _context.Authorization.GetPermission(ParamResources) == VelsaTix.User.AuthorizationFactory.CannotAccess)
			{
				this.SetException("error.unauthorizedQuery");
				return false;
			}
			var id = 0;
			if (_request.Contains(ParamId))
			{
				var param = _request[ParamId].ToString();
				if (param.IsNumber())
				{
					id = param.ToInt();
				}
				else
				{
					this.SetException("error.invalidResourceId");
					return false;
				}
			}
			IResource resource;
			// A nonzero id must load an existing, non-deleted resource with a nonzero Id. Id 0
			// creates a new resource from the factory.
			if (id != 0)
			{
				resource = ResourceFactory.GetResource(_context, id);
				if (resource == null || resource.Id == 0 || resource.IsDeleted)
				{
					this.SetException("error.cannotFoundResource");
					return false;
				}
			}
			else
			{
				resource = ResourceFactory.GetResource(_context);
			}

			// The type is set to Image on every save, for new and existing resources alike.
			resource.Type = eResourceType.Image;
			if (_request.Contains(ParamName))
			{
				resource.Name = _request[ParamName].ToString();
			}
			if (_request.Contains(ParamUrl))
			{
				resource.Url = _request[ParamUrl].ToString();
			}

			if (_request.Files != null && _request.Files.Count > 0 && _request.Files[ParamContent] != null)
			{
				var file = _request.Files[ParamContent];
				// The limit is 2 * 1024 * 1024 = 2,097,152 bytes. A 2,097,153-byte upload is
				// rejected, and this check runs before the file name is examined.
				if (file.ContentLength > 2 * 1024 * 1024 )
				{
					this.SetException("error.resourceSizeTooLarge");
					return false;
				}

				// An upload with an empty file name is ignored. The resource is then saved with
				// only its name and URL changes.
				if (file.FileName != "")
				{
					// The extension test is case-insensitive and anchored at the end, so
					// "Logo.PNG" passes while "logo.png.txt" fails.
					var re = new Regex(@"(\.png|\.jpg|\.jpeg|\.gif)$", RegexOptions.IgnoreCase);
					if (!re.IsMatch(file.FileName))
					{
						this.SetException("error.invalidFileExtension");
						return false;
					}

					resource.FileName = file.FileName;

					// The stream is attached before Save. A failure reports the resource's own
					// LastException message and skips saving.
					if (!resource.SetStream(file.InputStream))
					{
						this.SetException(resource.LastException.Message);
						return false;
					}
				}
			}
			if (resource.Save())
			{
				this.SetSuccessOutput(resource.ToJSON());
				return true;
			}
			this.SetException(resource.LastException.Message);
			return false;
		}

		private bool ExecuteDeleteResource()
		{
			if (_context.Authorization == null || _context.Authorization.GetPermission(ParamResources) == VelsaTix.User.AuthorizationFactory.CannotAccess)
			{
				this.SetException("error.unauthorizedQuery");
				return false;
			}
			var id = 0;
			if (_request.Contains(ParamId))
			{
				var param = _request[ParamId].ToString();
				if (param.IsNumber())
				{
					id = param.ToInt();
				}
				else
				{
					this.SetException("error.invalidResourceId");
					return false;
				}
			}
			// Deletion needs a nonzero numeric id. A missing or zero id gives invalidResourceId
			// before any lookup.
			if (id == 0)
			{
				this.SetException("error.invalidResourceId");
				return false;
			}
			var resource = ResourceFactory.GetResource(_context, id);
			// Deleted or unresolved resources cannot be deleted again; on success the removed
			// resource's JSON is returned.
			if (resource == null || resource.Id == 0 || resource.IsDeleted)
			{
				this.SetException("error.cannotFoundResource");
				return false;
			}
			if (resource.Delete())
			{
				this.SetSuccessOutput(resource.ToJSON());
				return true;
			}
			this.SetException(resource.LastException.Message);
			return false;
			
		}

		#endregion

		#region Search
		
		/// <summary>
		/// The pattern is passed unchanged to QuestionFactory.SearchToJSON, whose string result
		/// becomes the success output as is.
		/// </summary>
		private bool ExecuteSearch()
		{
			if (!_request.Contains(ParamPattern))
			{
				this.SetException("error.expectedPatternParam");
				return false;
			}

			var pattern = _request[ParamPattern].ToString();
			var str = QuestionFactory.SearchToJSON(_context, pattern);
			this.SetSuccessOutput(str);
			return true;
		}

		#endregion
    }
}
