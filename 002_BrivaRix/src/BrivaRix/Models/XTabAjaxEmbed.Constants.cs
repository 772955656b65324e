/*
 * Collects the fixed vocabulary and small record types nested inside XTabAjaxEmbed: action names
 * as strings, response format names, integer exception levels, a three-way execution state and
 * private value-type containers. The public static classes hold const values, which C# copies into
 * every compiled caller, so a changed value reaches another assembly only after that assembly is
 * rebuilt. The private structs bundle values that travel together, such as a calculated question
 * with its results and errors, or a script result with its processed text. Being structs, they are
 * copied on assignment and start with null references, zero and false.
 */
using System;
using System.Collections;
using VelsaTix.Core;
using VelsaTix.Survey;
using VelsaTix.Survey.UserData;

namespace BrivaRix.Models
{
    public partial class XTabAjaxEmbed: VelsaTix.Core.IExceptionnable
    {
        /// <summary>
        /// Every member is a const string holding a camel-case action name. Comparisons see the
        /// value, not the identifier, and a few values differ in spelling or casing from their
        /// identifiers, so trace usage by searching for the string value.
        /// </summary>
        public static class Action
        {
            public const string Login                              = "login";
            public const string Logout                             = "logout";
            public const string Display                            = "display";
            public const string GetSurveys                         = "getSurveys";
            public const string GetSurveyStatus                    = "getSurveyStatus";
            public const string GetSurveySettings                  = "getSurveySettings";
            public const string SaveSurveySettings                 = "saveSurveySettings";
            public const string GetProfiles                        = "getProfiles";
            public const string SaveProfile                        = "saveProfile";
            public const string DeleteProfile                      = "deleteProfile";
            public const string GetQuestions                       = "getQuestions";
            public const string GetResponses                       = "getResponses";
            /// <summary>
            /// The value writes SubPopulation with a capital P while the identifier writes
            /// Subpopulation; the plural, save and delete entries below follow the same split.
            /// </summary>
            public const string GetSubpopulation                   = "getSubPopulation";
            public const string GetSubpopulations                  = "getSubPopulations";
            public const string SaveSubpopulation                  = "saveSubPopulation";
            public const string DeleteSubpopulation                = "deleteSubPopulation";
            public const string GetWaves                           = "getWaves";
            public const string GetUniverses                       = "getUniverses";
            public const string GetWeightings                      = "getWeightings";
            public const string GetLevels                          = "getLevels";

            public const string GetChartTemplates                  = "getChartTemplates";
            public const string SaveChartTemplate                  = "saveChartTemplate";
            public const string DeleteChartTemplate                = "deleteChartTemplate";

            public const string GetTabStyles                       = "getTabStyles";
            public const string SaveTabStyle                       = "saveTabStyle";
            public const string DeleteTabStyle                     = "deleteTabStyle";

            /// <summary>
            /// The identifier writes Xtab while the value writes XTab, and the save and delete
            /// entries match that. A case-sensitive match must use the value exactly as written.
            /// </summary>
            public const string GetXtabSettings                    = "getXTabSettings";
            public const string SaveXtabSettings                   = "saveXTabSettings";
            public const string DeleteXtabSettings                 = "deleteXTabSettings";

            public const string GetPortfolios                      = "getPortfolios";
            public const string GetPortfolioToken                  = "getPortfolioToken";
            public const string GetPortfolio                       = "getPortfolio";
            public const string SavePortfolio                      = "savePortfolio";
            public const string DeletePortfolio                    = "deletePortfolio";

            public const string GetPortfolioLinks                  = "getPortfolioLinks";
            public const string GetPortfolioLink                   = "getPortfolioLink";
            public const string SavePortfolioLink                  = "savePortfolioLink";
            public const string DeletePortfolioLink                = "deletePortfolioLink";
            public const string GetPortfolioLinkLayouts            = "getPortfolioLinkLayouts";
            public const string GetPortfolioLinkThemes             = "getPortfolioLinkThemes";
            public const string SavePortfolioLinkTheme             = "savePortfolioLinkTheme";
            public const string DeletePortfolioLinkTheme           = "deletePortfolioLinkTheme";

            public const string GetPortfolioItems                  = "getPortfolioItems";
            public const string GetPortfolioItem                   = "getPortfolioItem";
            public const string SavePortfolioItem                  = "savePortfolioItem";
            public const string DeletePortfolioItem                = "deletePortfolioItem";
            public const string MovePortfolioItems                 = "movePortfolioItems";

            public const string GetCalculatedQuestions             = "getCalculatedQuestions";
            public const string SaveCalculatedQuestion             = "saveCalculatedQuestion";
            public const string ValidateCalculatedQuestion         = "validateCalculatedQuestion";
            public const string DeleteCalculatedQuestion           = "deleteCalculatedQuestion";
            public const string ValidateCalculatedResponse         = "validateCalculatedResponse";
            public const string GetCalculations                    = "getCalculations";
            public const string ValidateCalculation                = "validateCalculation";

            public const string Search                             = "search";
            public const string GetInterviews                      = "getInterviews";
            /// <summary>
            /// The value is a short abbreviation that does not follow the identifier's wording, so
            /// searching for the identifier text will not find places that use the raw string.
            /// </summary>
            public const string GetEncryptionAlgo                  = "getEncAl";
            public const string GetPages                           = "getPages";
            public const string LoadLocale                         = "loadLocale";

            public const string ValidateScript                     = "validateScript";
            public const string ValidateCleanupScript              = "validateCleanupScript";
            public const string DoTransaction                      = "doTransaction";

            public const string GetUserInfo                        = "getUserInfo";
            public const string SaveUserInfo                       = "saveUserInfo";
            public const string GetLanguages                       = "getLanguages";

            public const string ExportTo                           = "exportTo";

            public const string GetSharings                        = "getSharings";
            public const string SaveSharing                        = "saveSharing";
            public const string DeleteSharing                      = "deleteSharing";
            public const string GetContacts                        = "getContacts";
            public const string CreateIFrame                       = "createIFrame";

            public const string GetResources                       = "getResources";
            public const string SaveResource                       = "saveResource";
            public const string DeleteResource                     = "deleteResource";

            public const string GetActivity                        = "getActivity";
            public const string GetActivityStats                   = "getActivityStats";
            public const string GetActivityFilters                 = "getActivityFilters";
        }

        /// <summary>
        /// Results is a non-generic ArrayList, so its elements come out as object and need a cast.
        /// The struct does not tie ErrorCount to the contents of Errors. A default instance has
        /// ErrorCount 0 and null Question, Results, Errors and Exception.
        /// </summary>
        private struct CalculatedQuestionResult
        {
            public ICalculatedQuestion Question;
            public ArrayList           Results;
            public int                 ErrorCount;
            public JSONBuilder         Errors;
            public Exception           Exception;
        }

        /// <summary>
        /// Levels are plain int constants rather than an enum, so any int is accepted where a level
        /// is expected. The values are not consecutive (0, 1, then 10), so code must not treat them
        /// as array indexes or as steps of one.
        /// </summary>
        public static class ExceptionLevel
        {
            /// <summary>
            /// Being 0, this equals default(int), so an int field that was never assigned already
            /// compares equal to Normal.
            /// </summary>
            public const int Normal                                = 0;
            public const int InvalidAuthenticityToken              = 1;
            public const int Security                              = 10;
        }

        /// <summary>
        /// Continue is the first member and so has the value 0. That makes it what
        /// default(ExecutionState) and any unassigned field of this type hold, and reordering the
        /// members would change that default.
        /// </summary>
        private enum ExecutionState
        {
            Continue,
            ReturnTrue,
            ReturnFalse
        }

        /// <summary>
        /// Both values are lowercase. String == in C# is ordinal and case-sensitive, so "JSON" does
        /// not equal JSON here unless the caller normalises case first.
        /// </summary>
        public static class ResponseFormat
        {
            public const string JSON = "json";
            public const string HTML = "html";
        }

        /// <summary>
        /// A new instance has Position 0 and Enable false. As a value type, a copy read out of a
        /// collection is independent, so changing its Enable leaves the stored element unchanged
        /// until the modified copy is written back.
        /// </summary>
        private struct TotalResponse
        {
            public IResponse  Response;
            public int        Position;
            public bool       Enable;
        }

        /// <summary>
        /// Result is typed object and needs a cast. Exception here is a JSONBuilder, not
        /// System.Exception, unlike the field with the same name in CalculatedQuestionResult.
        /// </summary>
        private struct ValidateScriptResult
        {
            public object      Result;
            public string      Uglified;
            public JSONBuilder Exception;
        }
    }
}
