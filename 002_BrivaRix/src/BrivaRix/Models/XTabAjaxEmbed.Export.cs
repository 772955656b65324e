/*
 * Serves the export and lookup requests of this partial class: ExecuteExportTo works out the
 * entity and sends it either to the spreadsheet exporters or to the zip exporters for tab styles,
 * chart templates and portfolio link themes. The spreadsheet path builds an ExportSettings
 * (format, file name, optional renaming from a result title), turns a crosstab, raw data, activity
 * or portfolio result into data tables, and passes them to ExportToExcel. That method streams the
 * sheets into the response between PrepareResponseForFileDownload and EndResponseForFileDownload.
 * Failures call SetException with a message key and return false. The other methods return
 * languages, levels and portfolio items as JSON and handle logout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using VelsaTix.Activity;
using VelsaTix.Analysis.RawData;
using VelsaTix.Analysis.XTab;
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using VelsaTix.DataAccessLayer.Schemas;
using VelsaTix.Export;
using VelsaTix.Layout;
using VelsaTix.Survey.Scripting;
using VelsaTix.Survey.UserData;
using VelsaTix.User;
using DataTable = System.Data.DataTable;
using VelsaTix.Survey;

namespace BrivaRix.Models
{
    public partial class XTabAjaxEmbed : IExceptionnable
	{
		/// <summary>
		/// Portfolio link and portfolio token callers are always given the ParamPortfolio entity,
		/// so any entity parameter they send is ignored. Other callers must send ParamEntity; if it
		/// is missing or empty, the method reports expectedEntityParameter.
		/// </summary>
		private bool ExecuteExportTo()
		{
			string entity = string.Empty;
			switch (_context.Authentication)
			{
				case AuthenticationType.PortfolioLink:
				case AuthenticationType.PortfolioToken:
					entity = ParamPortfolio;
					break;
			}

			// Read only when the authentication type has not already fixed the entity.
			if (entity == string.Empty && _request.Contains(ParamEntity))
				entity = _request[ParamEntity].ToString();

			// Error if no entity
			if (entity == string.Empty)
			{
				SetException("error.expectedEntityParameter");
				return false;
			}

			// Lowercasing makes the match case-insensitive, so "CrossTab" selects "crosstab".
			// Because of this, the ParamPortfolio case label can only match if the constant's own
			// value is lowercase.
			entity = entity.ToLowerInvariant();

			switch (entity)
			{
				case "crosstab":
				case "rawdata":
				case "interviews":
				case ParamPortfolio:
				case "activity":
				case "activitystats":
					// These six entities all become spreadsheets and share the format and file
					// name handling below.
					return ExecuteExportToExcelEntities(entity);

				case "tabstyle":
					return ExecuteExportTabStyle();

				case "charttemplate":
					return ExecuteExportChartTemplate();

				case "portfoliolinktheme":
					return ExecuteExportPortfolioLinkTheme();
			}

			// Reached for any entity other than the nine listed, for example "chart".
			SetException("error.invalidEntityParameter");
			return false;
		}

		/// <summary>
		/// Requires ParamFileFormat to be "excel" or "iris" in any letter case; anything else
		/// reports invalidFileFormat. The file name defaults to the entity plus ".xlsx", so
		/// "rawdata" gives "rawdata.xlsx".
		/// </summary>
		private bool ExecuteExportToExcelEntities(string entity)
		{
			// Error if no export format
			if (!_request.Contains(ParamFileFormat))
			{
				SetException("error.expectedFileFormatParameter");
				return false;
			}

			// Retrieve and check Export format
			ExportSettings.eFormat exportFormat = ExportSettings.eFormat.None;
			string format = _request[ParamFileFormat].ToString();
			switch (format.ToLowerInvariant())
			{
				case "excel":
					exportFormat = ExportSettings.eFormat.Excel;
					break;
				case "iris":
					exportFormat = ExportSettings.eFormat.Iris;
					break;
			}

			if (exportFormat == ExportSettings.eFormat.None)
			{
				SetException("error.invalidFileFormat");
				return false;
			}

			// Retrieve filename
			string fileName = CleanFileName(entity) + ".xlsx";
			// A name supplied by the caller is kept only if, after cleaning, it already ends in
			// .xls or .xlsx. No extension is added here, unlike the zip exporters, which append
			// ".zip".
			if (_request.Contains(ParamFileName))
			{
				fileName = CleanFileName(_request[ParamFileName].ToString());
				if (!fileName.EndsWith(".xls", StringComparison.InvariantCultureIgnoreCase) && !fileName.EndsWith(".xlsx", StringComparison.InvariantCultureIgnoreCase))
				{
					SetException("error.invalidFileExtension");
					return false;
				}
			}

			// Retrieve export settings
			bool fileNameFromTitle = false;
			// Without this parameter the file name stays as set above, even when the result has a
			// title.
			if (_request.Contains(ParamFileNameFromTitle))
				fileNameFromTitle = JSONItemConvertToBool(_request[ParamFileNameFromTitle]);

			ExportSettings settings = new ExportSettings(fileName, exportFormat, fileNameFromTitle, false);
			// "rawdata" and "interviews" share one exporter, so both produce the same raw data
			// output.
			switch (entity)
			{
				case "rawdata":
				case "interviews":
					return ExportRawDataTo(settings);

				case "crosstab":
					return ExportCrossTabTo(settings);

				case ParamPortfolio:
					return ExportPortfolioTo(settings);

				case "activity":
					return ExportActivityTo(settings);

				case "activitystats":
					return ExportActivityStatsTo(settings);
			}

			SetException("error.invalidEntityParameter");
			return false;
		}

		/// <summary>
		/// Requires the properties/tabStyles right. The style is chosen by numeric ParamId first. A
		/// non-numeric id is an error and does not fall back to the name, while an id of 0 does
		/// fall back to a lookup by ParamName.
		/// </summary>
		private bool ExecuteExportTabStyle()
		{
			if (_context.Authorization == null || !_context.Authorization.IsAccessible("properties", "tabStyles"))
			{
				SetException("error.unauthorizedQuery");
				return false;
			}

			int tabStyleId = 0;

			if (_request.Contains(ParamId))
			{
				string tabStyleIdStr = _request[ParamId].ToString();
				if (MelveZo.MathUsefull.IsNumber(tabStyleIdStr))
					tabStyleId = Converter.ToInt(tabStyleIdStr);
				else
				{
					SetException("error.invalidTabStyleId");
					return false;
				}
			}

			if (tabStyleId == 0 && _request.Contains(ParamName))
			{
				string tabStyleName = _request[ParamName].ToString();
				// GetId turns the name into an id; if this still leaves 0, the request fails just
				// below as "not found".
				tabStyleId = GetId(Table.TabStyles, tabStyleName);
			}

			if (tabStyleId == 0)
			{
				SetException("error.cannotFoundSpecifyTabStyle");
				return false;
			}

			ITabStyle tabStyle = TabStyleFactory.GetTabStyle(_context, tabStyleId);
			// A factory result with Id 0 counts as missing, the same as null.
			if (tabStyle == null || tabStyle.Id == 0)
			{
				SetException("error.cannotFoundSpecifyTabStyle");
				return false;
			}

			// The format defaults to "less" when absent. Only "less" and "css" are accepted, in
			// any letter case.
			string fileFormat = _request.Contains(ParamFileFormat) ? _request[ParamFileFormat].ToString() : "less";
			fileFormat = fileFormat.ToLowerInvariant();
			if (fileFormat != "less" && fileFormat != "css")
			{
				SetException("error.invalidFileFormat");
				return false;
			}

			eTabStyleFormat tabStyleFormat = (fileFormat == "less") ? eTabStyleFormat.Less : eTabStyleFormat.CSS;

			// Retrieve filename
			string fileName = CleanFileName(tabStyle.Name) + ".zip";
			// The default name is the style's cleaned name plus ".zip". A caller's name gets
			// ".zip" appended when it lacks it, so "styles" becomes "styles.zip".
			if (_request.Contains(ParamFileName))
			{
				fileName = CleanFileName(_request[ParamFileName].ToString());
				if (!fileName.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase))
					fileName += ".zip";
			}

			// The download headers must be set before the style writes into the output stream, and
			// EndResponseForFileDownload must come only after the export has finished writing.
			PrepareResponseForFileDownload("application/x-compressed", fileName);
			tabStyle.Export(tabStyleFormat, _response.OutputStream);
			EndResponseForFileDownload();
			return true;
		}

		/// <summary>
		/// Follows the same id-then-name lookup, not-found checks and zip naming as the tab style
		/// export, but has no format choice. It requires the properties/chartTemplates right.
		/// </summary>
		private bool ExecuteExportChartTemplate()
		{
			if (_context.Authorization == null || !_context.Authorization.IsAccessible("properties", "chartTemplates"))
			{
				SetException("error.unauthorizedQuery");
				return false;
			}

			int chartTemplateId = 0;

			if (_request.Contains(ParamId))
			{
				string chartTemplateIdStr = _request[ParamId].ToString();
				if (MelveZo.MathUsefull.IsNumber(chartTemplateIdStr))
					chartTemplateId = Converter.ToInt(chartTemplateIdStr);
				else
				{
					SetException("error.invalidChartTemplateId");
					return false;
				}
			}

			if (chartTemplateId == 0 && _request.Contains(ParamName))
			{
				string chartTemplateName = _request[ParamName].ToString();
				chartTemplateId = GetId(Table.ChartTemplates, chartTemplateName);
			}

			if (chartTemplateId == 0)
			{
				SetException("error.cannotFoundSpecifyChartTemplate");
				return false;
			}

			IChartTemplate chartTemplate = ChartTemplateFactory.GetChartTemplate(_context, chartTemplateId);
			if (chartTemplate == null || chartTemplate.Id == 0)
			{
				SetException("error.cannotFoundSpecifyChartTemplate");
				return false;
			}

			// Retrieve filename
			string fileName = CleanFileName(chartTemplate.Name) + ".zip";
			if (_request.Contains(ParamFileName))
			{
				fileName = CleanFileName(_request[ParamFileName].ToString());
				if (!fileName.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase))
					fileName += ".zip";
			}

			PrepareResponseForFileDownload("application/x-compressed", fileName);
			chartTemplate.Export(_response.OutputStream);
			EndResponseForFileDownload();
			return true;
		}

		/// <summary>
		/// Needs both the portfolioLinks and portfolios permissions to be other than CannotAccess.
		/// Finding the theme and naming the zip follow the same pattern as the tab style export.
		/// </summary>
		private bool ExecuteExportPortfolioLinkTheme()
		{
			if (_context.Authorization == null || _context.Authorization.GetPermission("portfolioLinks") == VelsaTix.User.AuthorizationFactory.CannotAccess || _context.Authorization.GetPermission("portfolios") == VelsaTix.User.AuthorizationFactory.CannotAccess)
			{
				SetException("error.unauthorizedQuery");
				return false;
			}

			int themeId = 0;

			if (_request.Contains(ParamId))
			{
				string themeIdStr = _request[ParamId].ToString();
				if (MelveZo.MathUsefull.IsNumber(themeIdStr))
					themeId = Converter.ToInt(themeIdStr);
				else
				{
					SetException("error.invalidThemeId");
					return false;
				}
			}

			if (themeId == 0 && _request.Contains(ParamName))
			{
				string themeName = _request[ParamName].ToString();
				themeId = GetId(Table.PortfolioLinksThemes, themeName);
			}

			if (themeId == 0)
			{
				SetException("error.cannotFoundTheme");
				return false;
			}

			IPortfolioLinkTheme theme = PortfolioFactory.GetTheme(_context, themeId);
			if (theme == null || theme.Id == 0)
			{
				SetException("error.cannotFoundTheme");
				return false;
			}

			// Retrieve filename
			string fileName = CleanFileName(theme.Name) + ".zip";
			if (_request.Contains(ParamFileName))
			{
				fileName = CleanFileName(_request[ParamFileName].ToString());
				if (!fileName.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase))
					fileName += ".zip";
			}

			PrepareResponseForFileDownload("application/x-compressed", fileName);
			theme.Export(_response.OutputStream);
			EndResponseForFileDownload();
			return true;
		}

		/// <summary>
		/// A null or empty crosstab result reports noResult before any download headers are
		/// written.
		/// </summary>
		private bool ExportCrossTabTo(ExportSettings settings)
		{
			IXTabResultPageCollection results = DoCrossTab(settings);
			if (results == null || results.Count == 0)
			{
				SetException("error.noResult");
				return false;
			}

			// Rename file with results title
			if (settings.FileNameFromTitle && (!string.IsNullOrEmpty(results[0].Title) || !string.IsNullOrEmpty(results.Definition.PortfolioItemName)))
			{
				string fileName = string.IsNullOrEmpty(results.Definition.PortfolioItemName) ? results[0].Title : results.Definition.PortfolioItemName;
				fileName = CleanFileName(fileName);
				if (!string.IsNullOrEmpty(fileName) && (settings.Format == ExportSettings.eFormat.Excel || settings.Format == ExportSettings.eFormat.Iris))
					fileName += ".xlsx";

				if (!string.IsNullOrEmpty(fileName))
					settings.FileName = fileName;
			}

			// For Iris, SkipSummary is set before the tables are built, because
			// ToDataTableCollection receives these settings.
			if (settings.Format == ExportSettings.eFormat.Iris)
				settings.SkipSummary = true;

			return ExportToExcel(results.ToDataTableCollection(settings), settings);
		}

		/// <summary>
		/// A null definition returns false without setting an error here. When Execute fails, the
		/// exception's message text is sent instead of a message key, if there is one.
		/// </summary>
		private bool ExportActivityTo(ExportSettings settings)
		{
			IActivityRawDataDefinition definition = GetActiviyDefinition();
			if (definition == null)
				return false;

			IActivityRawData activity = ActivityFactory.GetRawData(_context, definition);
			if (!activity.Execute())
			{
				string error = "error.unhandleError";
				if (activity.LastException != null)
					error = activity.LastException.Message;
				SetException(error);
				return false;
			}

			if (activity.Result == null)
			{
				SetException("error.unhandleError");
				return false;
			}

			IActivityRawDataResult result = activity.Result;

			// Rename file with results title
			if (settings.FileNameFromTitle && (!string.IsNullOrEmpty(result.Title)))
			{
				string fileName = result.Title;
				fileName = CleanFileName(fileName);
				// Only the Excel format gets ".xlsx" added here. With Iris, the cleaned title is
				// used without an extension, unlike the crosstab and raw data exports.
				if (!string.IsNullOrEmpty(fileName) && settings.Format == ExportSettings.eFormat.Excel)
					fileName += ".xlsx";

				if (!string.IsNullOrEmpty(fileName))
					settings.FileName = fileName;
			}

			// The activity result becomes a single sheet in a new, empty collection.
			IExportDataTableCollection dataTables = ExportDataTableFactory.GetDataTableCollection("");
			dataTables.Add(result.ResultToDataTable());
			return ExportToExcel(dataTables, settings);
		}

		/// <summary>
		/// Mirrors ExportActivityTo for activity statistics, including the Excel-only ".xlsx"
		/// suffix when renaming from the title.
		/// </summary>
		private bool ExportActivityStatsTo(ExportSettings settings)
		{
			IActivityStatsDefinition definition = GetActiviyStatsDefinition();
			if (definition == null)
				return false;

			IActivityStats activity = ActivityFactory.GetStats(_context, definition);
			if (!activity.Execute())
			{
				string error = "error.unhandleError";
				if (activity.LastException != null)
					error = activity.LastException.Message;
				SetException(error);
				return false;
			}

			if (activity.Result == null)
			{
				SetException("error.unhandleError");
				return false;
			}

			IActivityStatsResult result = activity.Result;

			// Rename file with results title
			if (settings.FileNameFromTitle && (!string.IsNullOrEmpty(result.Title)))
			{
				string fileName = result.Title;
				fileName = CleanFileName(fileName);
				if (!string.IsNullOrEmpty(fileName) && settings.Format == ExportSettings.eFormat.Excel)
					fileName += ".xlsx";

				if (!string.IsNullOrEmpty(fileName))
					settings.FileName = fileName;
			}

			IExportDataTableCollection dataTables = ExportDataTableFactory.GetDataTableCollection("");
			dataTables.Add(result.ResultToDataTable());
			return ExportToExcel(dataTables, settings);
		}

		/// <summary>
		/// The definition and the raw data settings are both built from the request. "rawdata" and
		/// "interviews" both arrive here.
		/// </summary>
		private bool ExportRawDataTo(ExportSettings settings)
		{
			IRawDataDefinition definition = GetRawDataDefinition();
			IRawDataSettings rawDataSettings = GetRawDataSettings();
			IRawData rawData = RawDataFactory.GetRawData(_context, definition, rawDataSettings);

			if (!rawData.Execute())
			{
				SetException((rawData.LastException != null) ? rawData.LastException.Message : "error.unhandleError");
				return false;
			}

			IRawDataResult result = rawData.Result;

			// Rename file with results title
			if (settings.FileNameFromTitle && (!string.IsNullOrEmpty(result.Title) || !string.IsNullOrEmpty(definition.PortfolioItemName)))
			{
				string fileName = string.IsNullOrEmpty(definition.PortfolioItemName) ? result.Title : definition.PortfolioItemName;
				fileName = CleanFileName(fileName);
				if (!string.IsNullOrEmpty(fileName) && (settings.Format == ExportSettings.eFormat.Excel || settings.Format == ExportSettings.eFormat.Iris))
					fileName += ".xlsx";

				if (!string.IsNullOrEmpty(fileName))
					settings.FileName = fileName;
			}

			IExportDataTableCollection dataTables = ExportDataTableFactory.GetDataTableCollection("");
			// Passing settings lets the table conversion see the chosen format.
			dataTables.Add(result.ResultToDataTable(settings, ""));
			return ExportToExcel(dataTables, settings);
		}


		/// <summary>
		/// The export options depend on the authentication type. Explicit callers may narrow the
		/// export by subpopulation and by row, column and edge profiles. Token callers use the
		/// subpopulation from their token. Link callers are limited to what the link allows.
		/// </summary>
		private bool ExportPortfolioTo(ExportSettings settings)
		{
			IPortfolio portfolio = GetPortfolio();
			if (portfolio == null)
				return false;

			IPortfolioExportOptions options = PortfolioFactory.GetExportOptions();

			if (_context.Authentication == AuthenticationType.Explicit)
			{
				ISubPopulation subPopulation = GetXTabSubPopulation();
				if (subPopulation != null)
					options.SubPopulationIds.Add(subPopulation.Id);

				// Each profile replaces the portfolio's own only when it resolves to at least one
				// question.
				IQuestionCollection rows = GetProfile(ParamProfileRows, ParamRows);
				if (rows != null && rows.Count > 0)
					options.Rows = rows;

				IQuestionCollection columns = GetProfile(ParamProfileColumns, ParamColumns);
				if (columns != null && columns.Count > 0)
					options.Columns = columns;

				IQuestionCollection edges = GetProfile(ParamProfileEdges, ParamEdges);
				if (edges != null && edges.Count > 0)
					options.Edges = edges;
			}

			if ((_context.Authentication == AuthenticationType.PortfolioToken) && _tokenOptions != null)
			{
				// A subpopulation named in the token that cannot be resolved fails the whole
				// export rather than being dropped.
				if (_tokenOptions.ContainsKey("subpopulation"))
				{
					ISubPopulation subPopulation = GetXTabSubPopulation(_tokenOptions["subpopulation"]);
					if (subPopulation == null)
					{
						SetException("error.cannotFoundSpecifySubPopulation");
						return false;
					}

					options.SubPopulationIds.Add(subPopulation.Id);
				}
			}

			if (_context.Authentication == AuthenticationType.PortfolioLink)
			{
				IPortfolioLink security = _context.PortfolioLink;

				// The link's default subpopulation is added unless DefaultId is -9999.
				if (security.SubPopulationEntity.DefaultId != -9999)
					options.SubPopulationIds.Add(security.SubPopulationEntity.DefaultId);

				// Only SyvonixBG data sources have waves; options.Waves stays unset otherwise. The
				// wave block below checks the same condition before it uses options.Waves.
				if (_context.Survey != null && _context.Survey.DataSource.Type == eDataSourceType.WAVE)
					options.Waves = WaveFactory.GetCollection(_context);

				// SubPopulation
				if (_request.Contains(ParamSubPopulation))
				{
					ArrayList subPopulationStrs = new ArrayList();

					// The parameter may be a single value or an array; both are handled as a list.
					if (_request.IsArray(ParamSubPopulation))
						subPopulationStrs = (ArrayList)_request[ParamSubPopulation];
					else
						subPopulationStrs.Add(_request[ParamSubPopulation]);

					if (subPopulationStrs.Count > 0)
					{
						foreach (object subPopoulationStr in subPopulationStrs)
						{
							string s = subPopoulationStr.ToString();
							if (!string.IsNullOrEmpty(s))
							{
								int id = GetId(Table.SubPopulations, s);
								// Ids that are unknown (0) or not allowed by the link are silently
								// skipped.
								if (id != 0 && security.SubPopulationEntity.IsAllowed(id))
									options.SubPopulationIds.Add(id);
							}

							// In Single mode the loop stops after the first element, even if that
							// element was empty or rejected. For example, with ["x", "y"] where
							// "x" is not allowed, nothing is added.
							if (security.SubPopulationEntity.SelectionMode == ePortfolioLinkEntitySelectionMode.Single)
								break;
						}
					}
				}

				// Wave
				if (_context.Survey != null && _context.Survey.DataSource.Type == eDataSourceType.WAVE && _request.Contains(ParamWaves) && _request.IsArray(ParamWaves))
				{
					ArrayList wavesIds = ((ArrayList)(_request[ParamWaves]));
					List<int> selectedWavesIds = new List<int>();

					for (int i = 0; i < wavesIds.Count; i++)
					{
						// Non-numeric entries are skipped. The cast that follows requires each
						// numeric entry to be a boxed double.
						if (!IsNumber(wavesIds[i]))
							continue;

						int id = Convert.ToInt32((double)wavesIds[i]);
						if (!options.Waves.Contains(id))
							continue;

						selectedWavesIds.Add(id);
					}

					// The wave selection changes only when at least one valid id was sent. For
					// example, with waves 1, 2 and 3 and a request of [2, 9], 9 is skipped, wave 2
					// is selected and waves 1 and 3 are deselected. With [9] alone, every wave
					// keeps its current selection.
					if (selectedWavesIds.Count > 0)
					{
						foreach (IWave wave in options.Waves)
						{
							wave.IsSelected = selectedWavesIds.Contains(wave.Id);
						}
					}
				}
			}

			// A null or empty table collection reports noResults, and no download is started.
			IExportDataTableCollection dataTables = portfolio.ToDataTableCollection(options, null);
			if (dataTables != null && dataTables.Count > 0)
				return ExportToExcel(dataTables, settings);

			SetException("error.noResults");
			return false;
		}

		/// <summary>
		/// Excel and Iris both go through the same xlsx writer; any other format reports
		/// unknowErrorDuringExport. Null tables are skipped, so an empty or all-null collection
		/// still produces a workbook with no sheets.
		/// </summary>
		private bool ExportToExcel(IBasicList<IExportDataTable> dataTables, ExportSettings settings)
		{
			// excel
			if (settings.Format == ExportSettings.eFormat.Excel || settings.Format == ExportSettings.eFormat.Iris)
			{
				PrepareResponseForFileDownload(settings);
				IExport export = new ExportToXlsGen(_context, _response.OutputStream);
				foreach (IExportDataTable dt in dataTables)
				{
					if (dt == null)
						continue;

					export.AddSheet(dt);
				}

				// Close must run before EndResponseForFileDownload so that the workbook is
				// completely written into the stream.
				export.Close();
				EndResponseForFileDownload();
				return true;
			}

			SetException("error.unknowErrorDuringExport");
			return false;
		}

		/// <summary>
		/// Returns the survey languages as JSON.
		/// </summary>
		private bool ExecuteGetLanguages()
		{
			TalraRelLanguageCollection languages = SurveyFactory.GetLanguages(_context);

			SetSuccessOutput(languages.ToJSON());
			return true;
		}

		/// <summary>
		/// The checks run in this order: the properties/levels right, then user and survey
		/// settings, then the level list. Each has its own error key.
		/// </summary>
		private bool ExecuteGetLevels()
		{
			// Check authorization
			if (_context.Authorization == null || !_context.Authorization.IsAccessible("properties", "levels"))
			{
				SetException("error.unauthorizedQuery");
				return false;
			}

			// Check settings
			if (_context.SurveySettings == null)
			{
				SetException("error.cannotFoundSettingsForUserAndSurvey");
				return false;
			}

			// Retrieve levels
			ILoopLevelCollection levels = LoopLevelFactory.GetCollection(_context);
			if (levels == null)
			{
				SetException("error.cannotFoundListOfLevels");
				return false;
			}

			SetSuccessOutput(levels.ToJSON());
			return true;
		}

		private bool ExecuteLogout()
		{
			// Only acts when the request carries both token parameters; otherwise it reports
			// success without doing anything.
			if (_request.Contains(ParamExplicitAuthenticityToken) && _request.Contains(ParamAuthenticityToken))
			{
				IUser user = FindByAuthenticityToken(_request[ParamAuthenticityToken].ToString());

				if (_activityEvent == null)
					InitActivityEvent();

				// The stored session id is cleared only for one client application name, only for
				// users with concurrent sessions disabled, and only when the stored session is the
				// current one. Logging out from any other session leaves it in place.
				if ((_context.ClientApplicationName.ToLowerInvariant() == "askiavista") && ((user != null) && user.IsConcurrentSessionsDisabled() && (user.LastSessionId == _context.SessionId)))
				{
					// Clear LastSessionId
					user.SaveLastSessionId("");
				}
			}

			SetSuccessOutput(string.Empty);
			return true;
		}

		/// <summary>
		/// Explicit callers must name a portfolio that exists, belongs to the current survey and is
		/// not deleted; a deleted one gets its own portfolioDeleted error. The shorter token and
		/// link path reports a deleted portfolio as cannotFoundPortfolio.
		/// </summary>
		private bool ExecuteGetPortfolioItems()
		{
			// Check authorization
			if (_context.Authorization == null || _context.Authorization.GetPermission("portfolios") == VelsaTix.User.AuthorizationFactory.CannotAccess)
			{
				SetException("error.unauthorizedQuery");
				return false;
			}

			// Get portfolio
			int id;
			IPortfolio portfolio;

			// Token and link callers get the portfolio that is already loaded, restricted to the items the
			// token allows. The portfolio request parameter is ignored for them.
			if (_context.Authentication == AuthenticationType.PortfolioToken || _context.Authentication == AuthenticationType.PortfolioLink)
			{
				if (_portfolio == null || _portfolio.Id == 0 || _portfolio.IsDeleted)
				{
					SetException("error.cannotFoundPortfolio");
					return false;
				}

				// OnlyWithToken and TokenOptions limit the items serialized to those the token
				// allows. Results are left out.
				JSONPortfolioSettings settings = new JSONPortfolioSettings(withResults: false, verbose: false, questionSettings: null, xTabSettings: null, rawDataSettings: null) { OnlyWithToken = true, TokenOptions = _tokenOptions };

				SetSuccessOutput(_portfolio.Items.ToJSON(settings));
				return true;
			}

			if (!_request.Contains(ParamPortfolio))
			{
				SetException("error.expectedPortfolioParam");
				return false;
			}

			// GetId accepts the parameter as text, and any id of 0 or less is treated as not
			// found.
			id = GetId(Table.Portfolios, _request[ParamPortfolio].ToString());
			if (id <= 0)
			{
				SetException("error.cannotFoundPortfolio");
				return false;
			}

			portfolio = PortfolioFactory.GetPortfolio(_context, id);
			if (portfolio == null || portfolio.SurveyId != _context.Survey.Id)
			{
				SetException("error.cannotFoundPortfolio");
				return false;
			}

			if (portfolio.IsDeleted)
			{
				SetException("error.portfolioDeleted");
				return false;
			}

			SetSuccessOutput(portfolio.Items.ToJSON());
			return true;
		}

		/// <summary>
		/// A null item returns false without setting an error here. The JSON includes results and
		/// question properties.
		/// </summary>
		private bool ExecuteGetPortfolioItem()
		{
			// Check authorization
			if (_context.Authorization == null || _context.Authorization.GetPermission("portfolios") == VelsaTix.User.AuthorizationFactory.CannotAccess)
			{
				SetException("error.unauthorizedQuery");
				return false;
			}

			// Get Portfolio Item
			IPortfolioItem portfolioItem = GetPortfolioItem();
			if (portfolioItem == null)
				return false;

			// Get JSON
			JSONQuestionSettings jsonQuestionSettings = new JSONQuestionSettings(_syvonixScriptAdaptor);
			jsonQuestionSettings.ShowProperties = true;
			JSONPortfolioSettings settings = new JSONPortfolioSettings(withResults: true, verbose: IsVerbose(), questionSettings: jsonQuestionSettings, xTabSettings: GetJsonxTabSettings(), rawDataSettings: GetRawDataSettings());

			string additionalOutput = "";
			// Crosstab and raw data items add extra output built from their definitions; every
			// other item type sends an empty string.
			switch (portfolioItem.Type)
			{
				case ePortfolioItemType.CrossTab:
					additionalOutput = GetCrossTabAdditionalParameters(portfolioItem.Definition);
					break;
				case ePortfolioItemType.RawData:
					additionalOutput = GetRawAdditionalParameters(portfolioItem.RawDataDefinition);
					break;
			}

			SetSuccessOutput(portfolioItem.ToJSON(settings), additionalOutput);
			return true;
		}
	}
}
