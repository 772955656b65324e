/*
 * Builds, reads, writes and converts the calculation definitions of a cross-tab. Each Calculation
 * holds three SubCalculation codes (main, row total, column total), plus ranking options,
 * conditional formattings, an advanced-option table and number formatting. Calculations are
 * created in four ways: from the native XML written by ToXml, from an Analysis import that logs to
 * an IPortfolioReport, from a database query of standard calculations, or from a hard-coded
 * default list. After parsing, FixImplicit copies row and column codes from the default list and
 * FixAdvancedOptions normalises the option table, so both must run after the main code is known.
 * Calculations are exported to DorreVan objects, XML and JSON; CalculationFactory holds the two
 * cached static collections and the identifier counter.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Collections;
using MelveZo;
using WeldeTra;
using Analysis.UserData;

namespace Analysis.XTab
{
    /// <summary>
    /// Fabrique d'objet de calcul.
    /// </summary>
    public sealed class CalculationFactory
    {
        /// <summary>
        /// Filled from the database on the first GetStandardCollection call and reused after that
        /// for the life of the process. Its captions are in the language of the user who was active
        /// at that first call.
        /// </summary>
        private static ICalculationCollection s_MyStandardCollection = null;
        /// <summary>
        /// Hard-coded list built by GetDefaultCollection. FixImplicit reads row and column codes
        /// from it, looking each entry up by its identifier. It is rebuilt whenever it is found
        /// null or empty.
        /// </summary>
        private static ICalculationCollection s_MyDefaultCollection = null;
        /// <summary>
        /// Has the same value as the root element that CalculationCollection.ToXml builds from
        /// CALCULATION plus "s".
        /// </summary>
        public const string XML_CALCULATION_COLLECTION = "Calculations";

        /// <summary>
        /// Counter behind GetUniqueIdentifier. The first identifier handed out is 1001, so values
        /// below 1000 stay free. The default list uses its calculation codes, all below 1000, as
        /// identifiers.
        /// </summary>
        private static int s_nLastIdentifier = 1000;

        /// <summary>
        /// Default significant-digit value of RankingOptions. Because it is the default,
        /// RankingOptions.ToJSON leaves out "digits" while the value stays -1.
        /// </summary>
        public const int   RANKING_ALL_DIGITS = -1;
        /// <summary>
        /// Used as a row or column sub-code by the cross percentages and by 107. For example, 101
        /// uses it for columns and 102 for rows. A calculation whose main code is 9 is skipped by
        /// the collection's table and chart export and its XML export, and by its JSON export when
        /// totals are not requested.
        /// </summary>
        public const int   HUNDRED_PERCENT = 9;

        /// <summary>
        /// Calculation codes. GetCalculationType treats codes below 100 and 200-299 as flat, and
        /// 100-199 and 300-449 as cross. The predicates below group these codes, so a new code must
        /// be added to the matching predicate to get the right number format and advanced options.
        /// </summary>
        public const int   CALC_FLAT_COUNT = 0;
        private const int   CALC_CROSS_COUNT = 100;
        private const int   CALC_FLAT_PERCENTAGE = 1;
        private const int   CALC_FLAT_PERCENTAGE_CUMULATED = 2;
        private const int   CALC_CROSS_PERCENTAGE_ACCROSS = 101;
        private const int   CALC_CROSS_PERCENTAGE_DOWN = 102;
        private const int   CALC_CROSS_PERCENTAGE_OVERALL = 103;

        /// <summary>
        /// Codes whose calculations carry advanced options; FixAdvancedOptions chooses the option
        /// set from them. CALC_CROSS_KHI2 (500) is not in the default list.
        /// </summary>
        private const int   CALC_FLAT_CI_MINUS = 208;
        private const int   CALC_FLAT_CI_PLUS = 209;
        private const int   CALC_CROSS_CI_MINUS = 308;
        private const int   CALC_CROSS_CI_PLUS = 309;
        private const int   CALC_FLAT_INTERVAL_MINUS = 6;
        private const int   CALC_FLAT_INTERVAL_PLUS = 7;
        private const int   CALC_FLAT_STAT_STD_ERR_CLOSED = 207;
        private const int   CALC_CROSS_STAT_STD_ERR_NUM = 307;
        private const int   CALC_CROSS_KHI2 = 500;
        private const int   CALC_CROSS_SIG = 104;        
        private const int   CALC_CROSS_TEST_VALUE = 106;
        private const int   CALC_CROSS_STAT_SIG = 312;
        private const int   CALC_CROSS_COL_SIG = 108;
        private const int   CALC_CROSS_STAT_COL_SIG = 313;

        /// <summary>
        /// Keys of the advanced-option Hashtable. They are used as XML attribute names, sent to
        /// DorreVan as key="value" pairs, and written to JSON with a lower-case first letter.
        /// Renaming a key therefore changes all three outputs.
        /// </summary>
        public const string OPT_PERCENTAGE = "Percentage";
        public const string OPT_DEPENDENT = "Dependent";
        public const string OPT_INDEPENDENT = "Independent";
        public const string OPT_THRESHOLD = "Threshold";
        public const string OPT_STD_DEV_KNOWN = "StdDevKnown";
        public const string OPT_VS_TOTAL = "vsTotal";
        public const string OPT_MINUS = "Minus";
        public const string OPT_WHERE_SHOWN = "WhereShown";
        public const string OPT_TYPE = "Type";
        public const string OPT_BASE = "Base";
        public const string OPT_SHOW_LOW = "ShowLow";
        public const string OPT_SHOW_NORMAL = "ShowNormal";
        public const string OPT_SHOW_HIGH = "ShowHigh";
        public const string OPT_STUDENT = "Student";
        public const string OPT_STUDENT_DEGREES = "StudentDegrees";
        public const string OPT_AGAINST = "Against";
        public const string OPT_DISPLAY = "Display";
        public const string OPT_LOW = "Low";
        public const string OPT_NORMAL = "Normal";
        public const string OPT_HIGH = "High";

        /// <summary>
        /// Element and attribute names of the native XML format. The reader and the writer both use
        /// these constants, so a change here also changes which existing XML can be read.
        /// </summary>
        private static class eXmlMap
        {
            public const string CALCULATION = "Calculation";
            public const string CALCULATION_NAME = "Caption";
            public const string CALCULATION_IMPLICIT = "Implicit";
            public const string CALCULATION_IS_ROW = "IsRow";
            public const string CALCULATION_IS_COLUMN = "IsColumn";
            public const string CALCULATION_IS_QUESTION = "IsQuestion";
            public const string CALCULATION_IS_CROSS_TAB = "IsCrossTab";
            public const string CALCULATION_IS_HIDDEN = "Hidden";
            public const string CALCULATION_CODE = "CalcCode";
            public const string CALCULATION_SELECTED = "Selected";
            public const string CALCULATION_WEIGHTING_VISIBILITY = "WeightingVisibility";
            public const string CALCULATION_DISPLAY = "Display";

            public const string SUB_CALCULATION = "SubCalc";
            public const string SUB_CALCULATION_ID = "Id";
            public const string SUB_CALCULATION_CODE = "CalcCode";

            public const string CONDITIONAL_FORMATTINGS = "ConditionalFormattings";
            public const string CONDITIONAL_FORMATTING = "Conditional";
            public const string CONDITIONAL_FORMATTING_IF = "If";
            public const string CONDITIONAL_FORMATTING_VALUE1 = "Value1";
            public const string CONDITIONAL_FORMATTING_VALUE2 = "Value2";
            public const string CONDITIONAL_FORMATTING_EXTENT = "Extent";
            public const string CONDITIONAL_FORMATTING_ROW = "Row";
            public const string CONDITIONAL_FORMATTING_COLUMN = "Col";
            public const string CONDITIONAL_FORMATTING_CROSS_TAB = "Cross";

            public const string RANKING = "Ranking";
            public const string RANKING_ORIENTATION = "Type";
            public const string RANKING_ASCENDING = "Ascending";
            public const string RANKING_DIGITS = "Digits";

            public const string ADVANCED_OPTIONS = "Option";
            public const string SCRIPT = "Script";
            public const string NUMBER_FORMATTING = "CellFormat";
        }
 
        /// <summary>
        /// Renvoi une collection de calcul vide.
        /// </summary>
        /// <returns>Une collection de calcul vide.</returns>
        [CLSCompliant(false)]
        public static ICalculationCollection GetCollection()
        {
            return new CalculationCollection();
        }

        /// <summary>
        /// Renvoi une collection de calcul à partir d'un noeud XML.
        /// </summary>
        /// <param name="MyNode">Noeud XML.</param>
        /// <returns>Une collection de calcul à partir d'un noeud XML.</returns>
        [CLSCompliant(false)]
        public static ICalculationCollection GetCollection(XmlNode MyNode, IMergeOptions MergeOptions, IXTabDefinitionContext Context)
        {
            // Each child node of MyNode is read as one Calculation by the native reader.
            return new CalculationCollection(MyNode, MergeOptions, Context);
        }

        /// <summary>
        /// Renvoi la collection des calculs standards.
        /// </summary>
        /// <returns>La collection des calculs standards.</returns>
        [CLSCompliant(false)]
        public static ICalculationCollection GetStandardCollection()
        {
            // Loads only once. Later calls return the cached list even if the user's language has
            // changed since.
            if (s_MyStandardCollection == null)
            {
                s_MyStandardCollection = new CalculationCollection();

                // The user's LanguageId limits the joined translation rows to one language.
                LorreLio.User MyUser = MelveZo.AppContext.GetUser();

                // Rows are sorted by Type, then Order, and that sort sets the order of the
                // returned list. CalculationId is used as both the unique identifier and the main
                // code, so Calculation(int) and any lookup by identifier find an entry by its
                // code.
                string strSql = "SELECT AV_Calculations.CalculationId, AV_Calculations.Type, AV_Calculations.TotalInRow, AV_Calculations.TotalInCol, AV_Translation.TranslationCaption, AV_Calculations.[Order], AV_Translation.LanguageId, AV_Calculations.isChecked, AV_Calculations.isNotMainCalc " +
                                "FROM AV_Calculations " +
                                "INNER JOIN AV_Translation ON AV_Calculations.TranslationKey = AV_Translation.TranslationKey " +
                                "WHERE AV_Translation.LanguageId=" + MyUser.LanguageId + " "  +
                                "ORDER BY  AV_Calculations.Type,AV_Calculations.[Order], AV_Translation.LanguageId;";

                TelneNo.Query MyQuery = TelneNo.QueryFactory.GetQuery();
                System.Data.IDataReader MyReader = MyQuery.GetReader(strSql);

                // Each row becomes a Calculation whose identifier and main code are both
                // CalculationId, with row and column codes taken from TotalInRow and TotalInCol.
                // That constructor also runs SetDefaultNumberFormatting and FixAdvancedOptions.
                while (MyReader.Read())
                {
                    s_MyStandardCollection.Add(new Calculation((int)MyReader["CalculationId"], MyReader["TranslationCaption"].ToString(),
                                                               (int)MyReader["CalculationId"],
                                                               (int)MyReader["TotalInRow"], (int)MyReader["TotalInCol"]));
                }

                MyReader.Close();
            }

            return s_MyStandardCollection;
        }

        /// <summary>
        /// Renvoi une collection de calcul par défaut.
        /// </summary>
        /// <returns>Une collection de calcul par défaut.</returns>
        [CLSCompliant(false)]
        public static ICalculationCollection GetDefaultCollection()
        {
            // Each entry's identifier is the key FixImplicit looks up. The fourth and fifth
            // constructor arguments are the row and column codes that FixImplicit copies into a
            // loaded calculation with implicit totals.
            if (s_MyDefaultCollection == null || s_MyDefaultCollection.Count == 0)
            {
                ICalculationCollection MyReturned = new CalculationFactory.CalculationCollection();

                // Flat count has identifier 0, main code 0 and row and column codes 0. It is
                // selected and shown in both the table and the chart.
                MyReturned.Add(new Calculation(CALC_FLAT_COUNT, "calcCounts", CALC_FLAT_COUNT, 0, 0));
                MyReturned[MyReturned.Count - 1].IsSelected = true;
                MyReturned[MyReturned.Count - 1].Display = eCalculationDisplayType.TableAndChart;

                // Flat entries pass their own code as the row and column codes. A flat calculation
                // loaded with implicit totals therefore gets the same code in all three
                // sub-calculations.
                MyReturned.Add(new Calculation(CALC_FLAT_PERCENTAGE, "calcPercentage",
                                                CALC_FLAT_PERCENTAGE,
                                                CALC_FLAT_PERCENTAGE,
                                                CALC_FLAT_PERCENTAGE));
                MyReturned[MyReturned.Count - 1].IsSelected = true;

                MyReturned.Add(new Calculation(CALC_FLAT_PERCENTAGE_CUMULATED, "calcCumulatedPercentage",
                                                CALC_FLAT_PERCENTAGE_CUMULATED,
                                                CALC_FLAT_PERCENTAGE_CUMULATED,
                                                CALC_FLAT_PERCENTAGE_CUMULATED));                

                MyReturned.Add(new Calculation(3, "calcAnsweringFrequency", 3, 3, 3));
                MyReturned.Add(new Calculation(4, "calcMentionRate", 4, 4, 4));
                MyReturned.Add(new Calculation(5, "calcAskedFrequency", 5, 5, 5));

                MyReturned.Add(new Calculation(CALC_FLAT_INTERVAL_MINUS, "calcInterval(-)",
                                                CALC_FLAT_INTERVAL_MINUS,
                                                CALC_FLAT_INTERVAL_MINUS,
                                                CALC_FLAT_INTERVAL_MINUS));
                MyReturned.Add(new Calculation(CALC_FLAT_INTERVAL_PLUS, "calcInterval(+)",
                                                CALC_FLAT_INTERVAL_PLUS,
                                                CALC_FLAT_INTERVAL_PLUS,
                                                CALC_FLAT_INTERVAL_PLUS));                
                
                MyReturned.Add(new Calculation(8, "calcWeightingCoefficient", 8, 8, 8));

                // ------------------------------------------------------
                // Statistiques

                MyReturned.Add(new Calculation(200, "calcMean", 200, 200, 200));
                MyReturned[MyReturned.Count - 1].IsSelected = true;

                MyReturned.Add(new Calculation(201, "calcStandardDeviation", 201, 201, 201));

                MyReturned.Add(new Calculation(202, "calcNumberOfResponses", 202, 202, 202));
                MyReturned.Add(new Calculation(203, "calcNumberOfDK", 203, 203, 203));
                MyReturned.Add(new Calculation(204, "calcSum", 204, 204, 204));
                MyReturned.Add(new Calculation(205, "calcMinimum", 205, 205, 205));
                MyReturned.Add(new Calculation(206, "calcMaximum", 206, 206, 206));
                MyReturned.Add(new Calculation(CALC_FLAT_STAT_STD_ERR_CLOSED, "calcStandardError",
                                                CALC_FLAT_STAT_STD_ERR_CLOSED,
                                                CALC_FLAT_STAT_STD_ERR_CLOSED,
                                                CALC_FLAT_STAT_STD_ERR_CLOSED));
                MyReturned.Add(new Calculation(CALC_FLAT_CI_MINUS, "calcCIOnMean(-)",
                                                CALC_FLAT_CI_MINUS,
                                                CALC_FLAT_CI_MINUS,
                                                CALC_FLAT_CI_MINUS));
                MyReturned.Add(new Calculation(CALC_FLAT_CI_PLUS, "calcCIOnMean(+)",
                                                CALC_FLAT_CI_PLUS,
                                                CALC_FLAT_CI_PLUS,
                                                CALC_FLAT_CI_PLUS));
                MyReturned.Add(new Calculation(210, "calcVariance", 210, 210, 210));
                MyReturned.Add(new Calculation(211, "calcMedian", 211, 211, 211));
                MyReturned.Add(new Calculation(212, "calcSmoothingCoefficient", 212, 212, 212));
                MyReturned.Add(new Calculation(213, "calcAsymetryCoefficient", 213, 213, 213));
                MyReturned.Add(new Calculation(214, "calcGiniCoefficient", 214, 214, 214));
                MyReturned.Add(new Calculation(215, "calcStdDevEstimator", 215, 215, 215));

                // ------------------------------------------------------
                // Calculs croisés

                MyReturned.Add(new Calculation(CALC_CROSS_COUNT, "calcCounts", CALC_CROSS_COUNT, 0, 0));
                MyReturned[MyReturned.Count - 1].IsSelected = true;
                MyReturned[MyReturned.Count - 1].Display = eCalculationDisplayType.TableAndChart;

                // Percentage across uses 1 for its row totals and 9 for its column totals.
                // Percentage down swaps the two, and overall percentage uses 1 for both.
                MyReturned.Add(new Calculation(CALC_CROSS_PERCENTAGE_ACCROSS, "calcPercentageAccross",
                                                CALC_CROSS_PERCENTAGE_ACCROSS,
                                                CALC_FLAT_PERCENTAGE,
                                                HUNDRED_PERCENT));
                MyReturned[MyReturned.Count - 1].IsSelected = true;

                MyReturned.Add(new Calculation(CALC_CROSS_PERCENTAGE_DOWN, "calcPercentageDown",
                                                CALC_CROSS_PERCENTAGE_DOWN,
                                                HUNDRED_PERCENT,
                                                CALC_FLAT_PERCENTAGE));
                MyReturned.Add(new Calculation(CALC_CROSS_PERCENTAGE_OVERALL, "calcOverallPercentage",
                                                CALC_CROSS_PERCENTAGE_OVERALL,
                                                CALC_FLAT_PERCENTAGE,
                                                CALC_FLAT_PERCENTAGE));

                // Significance-type entries store -1 as row and column codes. FixImplicit copies
                // -1 into any loaded calculation with an implicit total and one of these codes.
                MyReturned.Add(new Calculation(CALC_CROSS_SIG, "calcSignificance",
                                                CALC_CROSS_SIG,
                                                -1,
                                                -1));
                MyReturned.Add(new Calculation(105, "calcCountsWhenIndependent", 105, 0, 0));
                MyReturned.Add(new Calculation(CALC_CROSS_TEST_VALUE, "calcTestValue",
                                                CALC_CROSS_TEST_VALUE,
                                                -1,
                                                -1));
                MyReturned.Add(new Calculation(107, "calcAffinityIndex", 107, HUNDRED_PERCENT, HUNDRED_PERCENT));
                MyReturned.Add(new Calculation(CALC_CROSS_COL_SIG, "calcColSignificativity",
                                                CALC_CROSS_COL_SIG,
                                                -1,
                                                -1));
                MyReturned.Add(new Calculation(109, "calcZScoreClosed", 109, -1, -1));
            
                // ------------------------------------------------------
                // Statistiques

                MyReturned.Add(new Calculation(300, "calcMean", 300, 200, 200));
                MyReturned[MyReturned.Count - 1].IsSelected = true;

                MyReturned.Add(new Calculation(301, "calcStandardDeviation", 301, 201, 201));

                MyReturned.Add(new Calculation(302, "calcNumberOfResponses", 302, 202, 202));
                MyReturned.Add(new Calculation(303, "calcNumberOfDK", 303, 203, 203));
                MyReturned.Add(new Calculation(304, "calcSum", 304, 204, 204));
                MyReturned.Add(new Calculation(305, "calcMinimum", 305, 205, 205));
                MyReturned.Add(new Calculation(306, "calcMaximum", 306, 206, 206));
                MyReturned.Add(new Calculation(CALC_CROSS_STAT_STD_ERR_NUM, "calcStandardError",
                                     CALC_CROSS_STAT_STD_ERR_NUM,
                                     CALC_FLAT_STAT_STD_ERR_CLOSED,
                                     CALC_FLAT_STAT_STD_ERR_CLOSED));
                MyReturned.Add(new Calculation(CALC_CROSS_CI_MINUS, "calcCIOnMean(-)",
                                     CALC_CROSS_CI_MINUS,
                                     CALC_FLAT_CI_MINUS,
                                     CALC_FLAT_CI_MINUS));
                MyReturned.Add(new Calculation(CALC_CROSS_CI_PLUS, "calcCIOnMean(+)",
                                     CALC_CROSS_CI_PLUS,
                                     CALC_FLAT_CI_PLUS,
                                     CALC_FLAT_CI_PLUS));
                MyReturned.Add(new Calculation(310, "calcVariance", 310, 210, 210));                
                MyReturned.Add(new Calculation(311, "calcMedian", 311, 211, 211));
                MyReturned.Add(new Calculation(CALC_CROSS_STAT_SIG, "calcSignificance",
                                     CALC_CROSS_STAT_SIG,
                                     -1,
                                     -1));
                MyReturned.Add(new Calculation(CALC_CROSS_STAT_COL_SIG, "calcColSignificativity",
                                     CALC_CROSS_STAT_COL_SIG,
                                     -1,
                                     -1));
                MyReturned.Add(new Calculation(314, "calcZScoreNumeric", 314, -1, -1));
                // This entry has identifier 315 but main code 215. FixImplicit finds it for a
                // loaded calculation whose code is 315 and gives it row and column codes 215.
                MyReturned.Add(new Calculation(315, "calcStdDevEstimator", 215, 215, 215));
                
                // Same test as above. The newly built list is stored only if the cache is still
                // null or empty; otherwise the cached list is returned and MyReturned is dropped.
                if (s_MyDefaultCollection == null || s_MyDefaultCollection.Count == 0)
                {
                    s_MyDefaultCollection = MyReturned;
                }
            }

            return s_MyDefaultCollection;
        }

        /// <summary>
        /// Renvoi un nouveau calcul.
        /// </summary>
        /// <returns>Un objet calcul.</returns>
        [CLSCompliant(false)]
        public static ICalculation GetCalculation()
        {
            // Returns a blank calculation with a fresh identifier, three sub-calculations with
            // code 0 and the field defaults. No number formatting or advanced options are applied.
            return new Calculation();
        }

        /// <summary>
        /// Renvoi un calcul.
        /// </summary>
        /// <returns>Un objet calcul.</returns>
        [CLSCompliant(false)]
        public static ICalculation GetCalculation(int Code)
        {
            // Code must be a CalculationId present in the standard list, because the constructor
            // copies its name and codes from that entry.
            return new Calculation(Code);
        }

        /// <summary>
        /// Renvoi un nouveau calcul à partir d'un noeud XML d'un Analysis.
        /// </summary>
        /// <param name="Node">Noeud XML.</param>
        /// <returns>Un objet calcul.</returns>
        [CLSCompliant(false)]
        public static ICalculation GetCalculationFromXmlAnalyse(XmlNode Node, IMergeOptions MergeOptions, ref IXTabDefinitionContext Context,ref IPortfolioReport Report)
        {
            // Entry point for the Analysis import format. Context and Report are passed by
            // reference down to the sub-calculations and item properties.
            return new Calculation(Node, MergeOptions, ref Context,ref Report);
        }

        /// <summary>
        /// Renvoi une nouvelle collection de mise en forme conditionnelle.
        /// </summary>
        /// <returns>Une collection de mise en forme conditionnelle.</returns>
        [CLSCompliant(false)]
        public static IConditionalFormattingCollection GetConditionalFormattingCollection()
        {
            return new ConditionalFormattingCollection();
        }

        /// <summary>
        /// Renvoi une nouvelle collection de mise en forme conditionnelle.
        /// </summary>
        /// <returns>Une collection de mise en forme conditionnelle.</returns>
        [CLSCompliant(false)]
        public static IConditionalFormatting GetConditionalFormatting()
        {
            return new ConditionalFormatting();
        }        

        /// <summary>
        /// Renvoi un nouvel identificateur unique. 
        /// </summary>
        /// <returns>Un nouvel identificateur unique. </returns>
        private static int GetUniqueIdentifier()
        {
            // Worked sequence: starting from 1000, calls return 1001, 1002, and so on up to 36000.
            // The next call passes 36000, resets to 1000 and returns 1000. After that the sequence
            // starts again at 1001, so identifiers repeat after 35001 calls.
            s_nLastIdentifier++;
            if (s_nLastIdentifier > 36000)
            {
                s_nLastIdentifier = 1000;// On utilse jamais les 1000 premiers identifiants
            }
            return s_nLastIdentifier;
        
        }

        /// <summary>
        /// Renvoi true si le calcul est un calcul d'effectif.
        /// </summary>
        /// <param name="CalculationId">Id du calcul.</param>
        /// <returns>true si le calcul est un calcul d'effectif.</returns>
        public static bool IsCount(int CalculationId)
        {
            // Matches only the flat (0) and cross (100) count codes. The XML readers use it to
            // choose the Count merge format, and SetDefaultNumberFormatting uses it to leave
            // digits untouched.
            return CalculationId == CALC_FLAT_COUNT ||
                   CalculationId == CALC_CROSS_COUNT;
        }

        /// <summary>
        /// Renvoi true si le calcul est un calcul de pourcentage.
        /// </summary>
        /// <param name="CalculationId">Id du calcul.</param>
        /// <returns>true si le calcul est un calcul de pourcentage.</returns>
        public static bool IsPercentage(int CalculationId)
        {
            // Matches the five percentage codes 1, 2, 101, 102 and 103. SetDefaultNumberFormatting
            // gives them a percent sign and one digit, and the XML readers choose the Percentage
            // merge format for them.
            return CalculationId == CALC_FLAT_PERCENTAGE ||
                   CalculationId == CALC_FLAT_PERCENTAGE_CUMULATED ||
                   CalculationId == CALC_CROSS_PERCENTAGE_ACCROSS ||
                   CalculationId == CALC_CROSS_PERCENTAGE_DOWN ||
                   CalculationId == CALC_CROSS_PERCENTAGE_OVERALL;
        }

        /// <summary>
        /// True for the codes that FixAdvancedOptions gives options to. Calculation.ToJSON adds
        /// "advancedOptions" only in that case, whatever keys the table holds.
        /// </summary>
        public static bool HasAdvancedOptions(int CalculationId)
        {
            return IsInterval(CalculationId) ||
                   IsCIOnMean(CalculationId) ||
                   IsStandardError(CalculationId) ||
                   IsKhi2(CalculationId) ||
                   IsSignificance(CalculationId) ||
                   IsColumnSignificance(CalculationId);
        }

        /// <summary>
        /// Confidence interval on the mean, minus and plus, flat (208, 209) and cross (308, 309).
        /// They share the Percentage option with intervals and standard errors.
        /// </summary>
        public static bool IsCIOnMean(int CalculationId)
        {
            return CalculationId == CALC_FLAT_CI_MINUS ||
                   CalculationId == CALC_FLAT_CI_PLUS ||
                   CalculationId == CALC_CROSS_CI_MINUS ||
                   CalculationId == CALC_CROSS_CI_PLUS;
        }

        /// <summary>
        /// Flat intervals only, codes 6 and 7.
        /// </summary>
        public static bool IsInterval(int CalculationId)
        {
            return CalculationId == CALC_FLAT_INTERVAL_MINUS ||
                   CalculationId == CALC_FLAT_INTERVAL_PLUS;
        }

        /// <summary>
        /// Flat 207 and cross 307.
        /// </summary>
        public static bool IsStandardError(int CalculationId)
        {
            return CalculationId == CALC_FLAT_STAT_STD_ERR_CLOSED ||
                   CalculationId == CALC_CROSS_STAT_STD_ERR_NUM;   
        }

        public static bool IsKhi2(int CalculationId)
        {
            return CalculationId == CALC_CROSS_KHI2;
        }

        /// <summary>
        /// Also matches the test value code 106, so it gets the same options as 104 and 312.
        /// </summary>
        public static bool IsSignificance(int CalculationId)
        {
            return CalculationId == CALC_CROSS_SIG ||
                   CalculationId == CALC_CROSS_STAT_SIG ||
                   CalculationId == CALC_CROSS_TEST_VALUE;
        }

        /// <summary>
        /// Codes 108 and 313. They get the largest option set, and HasColSig returns true when one
        /// of them is selected.
        /// </summary>
        public static bool IsColumnSignificance(int CalculationId)
        {
            return CalculationId == CALC_CROSS_COL_SIG ||
                   CalculationId == CALC_CROSS_STAT_COL_SIG;
        }

        /// <summary>
        /// Collection de calcul.
        /// </summary>
        [Serializable]
        private class CalculationCollection : ExtendedListBase<ICalculation, ICalculationCollection>, ICalculationCollection
        {
            public CalculationCollection(XmlNode XmlDefinition, IMergeOptions MergeOptions, IXTabDefinitionContext Context)
            {
                // Each child node becomes one Calculation, in document order, without any check of
                // its element name.
                for (int i = 0; i < XmlDefinition.ChildNodes.Count; i++)
                {
                    this.Add(new Calculation(XmlDefinition.ChildNodes[i], MergeOptions,Context));
                }
            }

            public CalculationCollection()
            {
            }

            public bool HasColSig()
            {
                // Only the main code is tested. An unselected column-significance calculation does
                // not count.
                foreach (ICalculation MyCalc in this)
                {
                    if (CalculationFactory.IsColumnSignificance(MyCalc[eSubCalculationIndex.main].CalculationCode) && MyCalc.IsSelected)
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Renvoi les calculs que l'on souhaite voir dans l'entête de tableau en objet avs.
            /// </summary>
            /// <returns>Un objet calculs du controle avs.</returns>
            /// <remarks>Si un calcul peut se retrouver dans l'entête, il est susceptible de ne pas être
            /// intégré à la table. C'est le cas des colonnes de significativité avancée où les lettres
            /// s'affichent en regard des chiffres de l'entête.</remarks>
            public DorreVan.Calculations ToAVSCalculations(eCalculationType type)
            {
                // Table export: calculations displayed only as a chart are left out.
                return ToAVSCalculation(type, false);
            }

            /// <summary>
            /// Renvoi les calculs qu'il faut dessiner dans un graphique en objet avs.
            /// </summary>
            /// <returns>Un objet calculs du controle avs.</returns>
            /// <remarks>Le paramètre "IsChart" est obligatoire pour filter les calculs de colonne
            /// de significativité avancée qui ne doivent pas s'afficher dans les graphiques.</remarks>
            public DorreVan.Calculations ToAVSChartCalculation(eCalculationType type)
            {
                // Chart export: calculations displayed only as a table are left out.
                return ToAVSCalculation(type, true);
            }

            /// <summary>
            /// Renvoi les calculs en objet avs.
            /// </summary>
            /// <returns>Un objet calculs du controle avs.</returns>
            private DorreVan.Calculations ToAVSCalculation(eCalculationType Type, bool IsChart)
            {
                DorreVan.Calculations MyCalcultions = new DorreVan.Calculations();

                IEnumerator<ICalculation> Enum = GetEnumerator();

                while (Enum.MoveNext())
                {
                    // A calculation is exported when its main code is not 9, it is selected, its
                    // Display suits the target and its type equals Type. For example, a selected
                    // code 102 with Display Table is returned for Cross in table mode and skipped
                    // in chart mode. TableAndChart passes both modes.
                    if (Enum.Current[eSubCalculationIndex.main].CalculationCode != 9 && Enum.Current.IsSelected)
                    {                        
                        // In chart mode, Table-only entries stop here.
                        if (!IsChart || Enum.Current.Display != eCalculationDisplayType.Table)
                        {
                            // In table mode, Chart-only entries stop here.
                            if (IsChart || Enum.Current.Display != eCalculationDisplayType.Chart)
                            {
                                if (Enum.Current.GetCalculationType() == Type)
                                {
                                    MyCalcultions.Add(Enum.Current.ToAVSCalculation());
                                }
                            }
                        }                        
                    }
                }                

                return MyCalcultions;
            }

            /// <summary>
            /// Renvoi le XML des objets Calcul.
            /// </summary>
            /// <returns>Xml du calcul.</returns>
            public string ToXml(ref IXTabDefinitionContext context)
            {
                // An empty collection gives an empty string rather than an empty Calculations
                // element.
                if (Count == 0)
                {
                    return string.Empty;
                }

                StringBuilder MyStringBuilder = new StringBuilder();

                MyStringBuilder.Append("<" + eXmlMap.CALCULATION + "s" + ">");

                IEnumerator<ICalculation> Enum = GetEnumerator();

                while (Enum.MoveNext())
                {
                    // Main code 9 is never written. A collection holding only such entries still
                    // writes an empty Calculations element.
                    if (Enum.Current[eSubCalculationIndex.main].CalculationCode != 9)
                    {
                        MyStringBuilder.Append(Enum.Current.ToXml(ref context));
                    }
                }

                MyStringBuilder.Append("</" + eXmlMap.CALCULATION + "s" + ">");
                return MyStringBuilder.ToString();
            }

            /// <summary>
            /// Renvoi le XML des objets Calcul.
            /// </summary>
            /// <returns>Xml du calcul.</returns>
            public string ToXml()
            {
                // Uses the default definition context. Any changes the writers make to it are lost
                // after this call.
                IXTabDefinitionContext context = XTabFactory.GetDefaultDefinitionContext();
                return ToXml(ref context);
            }

            ///<summary>
            /// Renvoi le JSON des objets Calcul.
            /// </summary>
            /// <param name="jsonSettings">Settings of the JSON output</param>
            /// <returns>Collection of JSON metadata about Calculations</returns>
            public string ToJSON(JSONCalculationSettings jsonSettings)
            {
                // The result concatenates, in list order, the JSON object of each calculation that
                // passes the filters below.
                JSONBuilder child = new JSONBuilder();
                foreach (ICalculation calc in this)
                {
                    // Unselected calculations are skipped, except if the json settings are on verbose mode.
                    if(calc.IsSelected || jsonSettings.Verbose)
                    {
                        // JSON Dimension filter: only the calculations of the requested dimension are kept
                        if (jsonSettings.Dimension != eJSONCalculationDimension.All &&
                            !( (jsonSettings.Dimension == eJSONCalculationDimension.Flat && calc.GetCalculationType() == eCalculationType.Flat) ||
                               (jsonSettings.Dimension == eJSONCalculationDimension.Cross && calc.GetCalculationType() == eCalculationType.Cross))
                           )
                        {
                            // Example: with Dimension set to Flat, a code 300 calculation is cross
                            // and is skipped here.
                            continue;
                        }


                        // If calc is a BASES (code 9) and totals are not requested, we have to skip this calc
                        // or, if calc code is 400 or more and the totals are requested, we have to skip this calc too.
                        if ((calc[eSubCalculationIndex.main].CalculationCode == 9 && !jsonSettings.IncludeTotals) ||
                            (calc[eSubCalculationIndex.main].CalculationCode >= 400 && jsonSettings.IncludeTotals))
                        {
                            continue;
                        }

                        child.Append(calc.ToJSON(jsonSettings));
                    }
                }

                return child.ToString();
            }

            /// <summary>
            /// Each calculation is copied with Calculation.Clone, so the copies keep the source
            /// identifiers. The new modifier hides the base Clone.
            /// </summary>
            public new ICalculationCollection Clone()
            {
                CalculationCollection MyReturned = new CalculationCollection();

                foreach (ICalculation MyCalc in this)
                {
                    MyReturned.Add(MyCalc.Clone());
                }

                return MyReturned;
            }
        }

        /// <summary>
        /// Objet représentant un calcul.
        /// </summary>
        [Serializable]
        private class Calculation : ICalculation
        {
            /// <summary>
            /// Name as stored and as written by ToXml. GetDisplayName looks it up in the
            /// translation table before display.
            /// </summary>
            private string  m_strName = string.Empty;
            /// <summary>
            /// Exposed as text by UniqueIdentifier. It comes from GetUniqueIdentifier, or is set to
            /// the code in the default and standard lists, or is copied by Clone.
            /// </summary>
            private int     m_nId;
            private string  m_strScript = string.Empty;
            /// <summary>
            /// The four flags start true and Hidden starts false. ToXml writes a flag only when it
            /// differs from this start value, and the native reader falls back to the current
            /// value, so these initializers are part of the XML format.
            /// </summary>
            private bool    m_isCrossTab = true;
            private bool    m_isRow = true;
            private bool    m_isColumn = true;
            private bool    m_isTotalImplicit = true;
            private bool    m_isSelected;
            private bool    m_isHidden;

            /// <summary>
            /// Always holds three SubCalculation entries, in the order main, Row, Column.
            /// ToAVSCalculation, Clone and the import reader all rely on exactly three slots.
            /// </summary>
            private ArrayList m_arrSubCalculations = new ArrayList();
            private eCalculationDisplayType m_nDisplay;
            private IRankingOptions m_MyRankingOptions = new RankingOptions();
            private IConditionalFormattingCollection m_MyConditionalFormattings = new ConditionalFormattingCollection();
            /// <summary>
            /// Maps option name to value. Values read from XML start as strings, and the
            /// AddAdvancedOptions overloads turn them into bool, double or int, which the JSON and
            /// DorreVan exports check.
            /// </summary>
            private Hashtable m_MyAdvancedOptions = new Hashtable();
            private INumberFormatting m_MyNumberFormatting = new NumberFormatting();

            /// <summary>
            /// Constructeur par défaut.
            /// </summary>
            public Calculation()
            {
                // Clone builds on this constructor and overwrites every field.
                m_nId = GetUniqueIdentifier();
                this.InitSubCalculations();
            }

            /// <summary>
            /// Constructeur à partir du code.
            /// </summary>
            public Calculation(int Code)
            {
                // Takes a fresh identifier rather than Code; Code only selects the template. The
                // flags are not copied from the template, so they keep their field defaults.
                m_nId = GetUniqueIdentifier();
                ICalculationCollection MyDefaultCalculations = GetStandardCollection();
                ICalculation MyOriginal = MyDefaultCalculations.GetFromUniqueIdentifier(Code.ToString());
                this.m_strName = MyOriginal.Name;
                this.InitSubCalculations();
                ((SubCalculation)m_arrSubCalculations[0]).CalculationCode = MyOriginal[eSubCalculationIndex.main].CalculationCode;
                ((SubCalculation)m_arrSubCalculations[1]).CalculationCode = MyOriginal[eSubCalculationIndex.Row].CalculationCode;
                ((SubCalculation)m_arrSubCalculations[2]).CalculationCode = MyOriginal[eSubCalculationIndex.Column].CalculationCode;
                // Number formatting and options depend on the main code just copied, so these
                // calls must come after it.
                this.SetDefaultNumberFormatting();
                this.FixAdvancedOptions();
            }

            /// <summary>
            /// Used by the default and standard lists: the identifier is supplied by the caller,
            /// not generated.
            /// </summary>
            public Calculation(int UniqueIdentifier, string Name, int MainCode, int RowCode, int ColumnCode) 
            {
                m_nId = UniqueIdentifier;
                m_strName = Name;
                this.InitSubCalculations();
                // The codes must be set before SetDefaultNumberFormatting and FixAdvancedOptions,
                // because both read the main code.
                this[eSubCalculationIndex.main].CalculationCode = MainCode;
                this[eSubCalculationIndex.Row].CalculationCode = RowCode;
                this[eSubCalculationIndex.Column].CalculationCode = ColumnCode;
                this.SetDefaultNumberFormatting();
                this.FixAdvancedOptions();
            }

            public Calculation(XmlNode Node, IMergeOptions MergeOptions, IXTabDefinitionContext Context)
            {
                // The three slots must exist before FromXml, which writes the main code and may
                // replace slots.
                this.InitSubCalculations();
                this.FromXml(Node, MergeOptions,Context);
            }

            public Calculation(XmlNode Node, IMergeOptions MergeOptions, ref IXTabDefinitionContext Context, ref IPortfolioReport Report)
            {
                this.InitSubCalculations();
                this.FromXml(Node, MergeOptions,ref Context,ref Report);
            }

            private void InitSubCalculations()
            {
                // Clearing first means repeated calls always leave exactly three entries with code
                // 0.
                m_arrSubCalculations.Clear();
                m_arrSubCalculations.Add(new SubCalculation(eSubCalculationIndex.main, 0));
                m_arrSubCalculations.Add(new SubCalculation(eSubCalculationIndex.Row, 0));
                m_arrSubCalculations.Add(new SubCalculation(eSubCalculationIndex.Column, 0));
            }

            /// <summary>
            /// Native reader. Each attribute read passes the current field value as its fallback,
            /// except Selected, which falls back to true. Order matters: the main code from
            /// CalcCode comes first, then the child elements, then the number formatting (which
            /// reads the main code), then FixImplicit and FixAdvancedOptions.
            /// </summary>
            private void FromXml(XmlNode Node, IMergeOptions MergeOptions, IXTabDefinitionContext Context)
            {
                XmlNode NodeNumberFormat = null;
                XmlAttributeCollection collNodes = Node.Attributes;

                // Nouveaux ID des calculs
                m_nId = GetUniqueIdentifier();

                // Nom du calcul
                this.m_strName = Converter.GetXmlValue(m_strName, collNodes[eXmlMap.CALCULATION_NAME]);

                // Sélectionné
                this.m_isSelected = Converter.GetXmlValue(true, collNodes[eXmlMap.CALCULATION_SELECTED]);

                // Type de calcul
                this.m_isCrossTab = Converter.GetXmlValue(m_isCrossTab, collNodes[eXmlMap.CALCULATION_IS_CROSS_TAB]);
                this.m_isRow = Converter.GetXmlValue(m_isRow, collNodes[eXmlMap.CALCULATION_IS_ROW]);
                this.m_isColumn = Converter.GetXmlValue(m_isColumn, collNodes[eXmlMap.CALCULATION_IS_COLUMN]);
                this.m_isTotalImplicit = Converter.GetXmlValue(m_isTotalImplicit, collNodes[eXmlMap.CALCULATION_IMPLICIT]);
                this.m_isHidden = Converter.GetXmlValue(m_isHidden, collNodes[eXmlMap.CALCULATION_IS_HIDDEN]);
                // Display is stored as an int attribute and cast back to eCalculationDisplayType.
                this.m_nDisplay = (eCalculationDisplayType)Converter.GetXmlValue((int)m_nDisplay, collNodes[eXmlMap.CALCULATION_DISPLAY]);

                // CalcCode is present only when ToXml found default sub-calculations. Otherwise
                // the main code comes from the SubCalc element for the main slot.
                this[eSubCalculationIndex.main].CalculationCode = Converter.GetXmlValue(this[eSubCalculationIndex.main].CalculationCode, collNodes[eXmlMap.CALCULATION_CODE]);

                // Descente dans l'arbre
                for (int i = 0; i < Node.ChildNodes.Count; i++)
                {
                    XmlNode MyNode = Node.ChildNodes[i];
                    // The SubCalc Id selects the slot in m_arrSubCalculations, so it must be 0, 1
                    // or 2; the ArrayList indexer throws for any other value. A SubCalc for the
                    // main slot replaces the code taken from the CalcCode attribute.
                    if (MyNode.Name == eXmlMap.SUB_CALCULATION && MyNode.Attributes[eXmlMap.SUB_CALCULATION_ID] != null)
                    {
                        int nId = Converter.ToInt(MyNode.Attributes[eXmlMap.SUB_CALCULATION_ID].Value);
                        m_arrSubCalculations[nId] = new SubCalculation(MyNode, Context);
                    }
                    // A Ranking element switches ranking on. Without one, the inactive default
                    // stays.
                    if (MyNode.Name == eXmlMap.RANKING)
                    {
                        m_MyRankingOptions = new RankingOptions(MyNode);
                    }
                    if (MyNode.Name == eXmlMap.CONDITIONAL_FORMATTINGS)
                    {
                        m_MyConditionalFormattings = new ConditionalFormattingCollection(MyNode);
                    }
                    // Options are added with Hashtable.Add, so a second Option element repeating a
                    // key makes Add throw. Values stay strings until FixAdvancedOptions runs.
                    if (MyNode.Name == eXmlMap.ADVANCED_OPTIONS)
                    {
                        this.FromAdvancedOptions(MyNode);
                    }
                    if (MyNode.Name == eXmlMap.SCRIPT)
                    {
                        m_strScript = MyNode.InnerText;
                    }
                    // The element is kept until after the loop so the fallback below can tell
                    // whether one was present.
                    if (MyNode.Name == eXmlMap.NUMBER_FORMATTING)
                    {
                        NodeNumberFormat = MyNode;
                    }
                }

                // Pas de noeud de formatage des nombres ou des pourcentages
                if (NodeNumberFormat == null)
                {                    
                    // Without a CellFormat element, formatting comes from the merge options: Count
                    // for codes 0 and 100, Percentage for the five percentage codes, and Other
                    // otherwise. For example, code 102 takes
                    // MergeOptions.NumberFormattings.Percentage.
                    IMergeOptionsNumberFormatting NumberFormat = MergeOptions.NumberFormattings.Other;
                    if (IsCount(this[eSubCalculationIndex.main].CalculationCode)) NumberFormat = MergeOptions.NumberFormattings.Count;
                    else if (IsPercentage(this[eSubCalculationIndex.main].CalculationCode)) NumberFormat = MergeOptions.NumberFormattings.Percentage;

                    // Values are copied onto the existing NumberFormatting object.
                    // ReplaceSmallThreshold becomes SmallThreshold, ShowPercentageSign becomes
                    // PercentageSign and WrapTextWithParenthesis becomes Parenthesis.
                    m_MyNumberFormatting.Digits = NumberFormat.Digits;
                    m_MyNumberFormatting.EnableSmallReplacement = NumberFormat.EnableSmallReplacement;
                    m_MyNumberFormatting.EnableZeroReplacement = NumberFormat.EnableZeroReplacement;
                    m_MyNumberFormatting.ReplaceSmallBy = NumberFormat.ReplaceSmallBy;
                    m_MyNumberFormatting.SmallThreshold = NumberFormat.ReplaceSmallThreshold;
                    m_MyNumberFormatting.ReplaceZeroBy = NumberFormat.ReplaceZeroBy;
                    m_MyNumberFormatting.PercentageSign = NumberFormat.ShowPercentageSign;
                    m_MyNumberFormatting.Parenthesis = NumberFormat.WrapTextWithParenthesis;
                }
                else
                {
                    m_MyNumberFormatting = new NumberFormatting(NodeNumberFormat);
                }

                // FixImplicit may overwrite Row and Column codes read from SubCalc elements.
                // FixAdvancedOptions converts the option strings read above.
                this.FixImplicit();
                this.FixAdvancedOptions();
            }

            /// <summary>
            /// Analysis import reader that logs to Report. Unlike the native reader, CrossTab, Row,
            /// Column and Implicit default to false when absent. Sub-calculations come from C0, C1
            /// and C2 elements, a Script element is reported and dropped, and any unknown element
            /// is reported.
            /// </summary>
            private void FromXml(XmlNode Node, IMergeOptions MergeOptions, ref IXTabDefinitionContext Context, ref IPortfolioReport Report)
            {
                XmlNode NodeNumberFormat = null;
                XmlAttributeCollection collNodes = Node.Attributes;

                m_nId = GetUniqueIdentifier();
                this.m_strName = Converter.GetXmlValue(m_strName, collNodes[eXmlMap.CALCULATION_NAME]);
                // The title is logged before any report line about the children.
                Report.AppendTitle("Import calculation " + this.Name);

                // Sélectionné
                this.m_isSelected = Converter.GetXmlValue(true, collNodes[eXmlMap.CALCULATION_SELECTED]);
                
                // Type de calcul
                this.m_isCrossTab = Converter.GetXmlValue(false, collNodes[eXmlMap.CALCULATION_IS_CROSS_TAB]);
                this.m_isRow = Converter.GetXmlValue(false, collNodes[eXmlMap.CALCULATION_IS_ROW]);
                this.m_isColumn = Converter.GetXmlValue(false, collNodes[eXmlMap.CALCULATION_IS_COLUMN]);
                this.m_isTotalImplicit = Converter.GetXmlValue(false, collNodes[eXmlMap.CALCULATION_IMPLICIT]);

                this.m_isHidden = Converter.GetXmlValue(m_isHidden, collNodes[eXmlMap.CALCULATION_IS_HIDDEN]);
                this.m_nDisplay = (eCalculationDisplayType)Converter.GetXmlValue((int)m_nDisplay, collNodes[eXmlMap.CALCULATION_DISPLAY]);

                this[eSubCalculationIndex.main].CalculationCode = Converter.GetXmlValue(this[eSubCalculationIndex.main].CalculationCode, collNodes[eXmlMap.CALCULATION_CODE]);

                // Descente dans l'arbre
                for (int i = 0; i < Node.ChildNodes.Count; i++)
                {
                    XmlNode MyNode = Node.ChildNodes[i];
                    if (MyNode.Name == "C0")
                    {
                        // C0, C1 and C2 fill the main, Row and Column slots. A C0 element replaces
                        // the code taken from the attributes, and a C0 without CalcCode gives main
                        // code 0.
                        m_arrSubCalculations[0] = new SubCalculation(MyNode, eSubCalculationIndex.main, ref Context, ref Report);
                    }
                    else if (MyNode.Name == "C1")
                    {
                        m_arrSubCalculations[1] = new SubCalculation(MyNode, eSubCalculationIndex.Row, ref Context, ref Report);
                    }
                    else if (MyNode.Name == "C2")
                    {
                        m_arrSubCalculations[2] = new SubCalculation(MyNode, eSubCalculationIndex.Column, ref Context, ref Report);
                    }
                    else if (MyNode.Name == eXmlMap.RANKING)
                    {
                        m_MyRankingOptions = new RankingOptions(MyNode);
                    }
                    else if (MyNode.Name == eXmlMap.CONDITIONAL_FORMATTINGS)
                    {
                        // This variant reads each Conditional element's formatting from its own
                        // attributes.
                        m_MyConditionalFormattings = new ConditionalFormattingCollection(MyNode, ref Report);
                    }
                    else if (MyNode.Name == eXmlMap.ADVANCED_OPTIONS)
                    {
                        this.FromAdvancedOptions(MyNode);
                    }
                    else if (MyNode.Name == eXmlMap.SCRIPT)
                    {
                        Report.Append("The script of calculation is not supported:" + MyNode.InnerText);
                    }
                    else if (MyNode.Name == "LSWU")
                    {
                        // Sets the properties of the current main slot. A later C0 element
                        // replaces that whole slot and loses these properties; an earlier C0 keeps
                        // its code and gets these properties.
                        this[eSubCalculationIndex.main].Properties = ItemPropertiesFactory.FromXml(MyNode, ref Context, ref Report);
                    }
                    else if (MyNode.Name == eXmlMap.NUMBER_FORMATTING)
                    {
                        NodeNumberFormat = MyNode;
                    }
                    else
                    {
                        Report.Append("The node '" + MyNode.Name + "' from the definition of calculation is not supported");
                    }
                }

                // Pas de noeud de formatage des nombres ou des pourcentages
                if (NodeNumberFormat == null)
                {
                    IMergeOptionsNumberFormatting NumberFormat = MergeOptions.NumberFormattings.Other;
                    if (IsCount(this[eSubCalculationIndex.main].CalculationCode)) NumberFormat = MergeOptions.NumberFormattings.Count;
                    else if (IsPercentage(this[eSubCalculationIndex.main].CalculationCode)) NumberFormat = MergeOptions.NumberFormattings.Percentage;

                    m_MyNumberFormatting.Digits = NumberFormat.Digits;
                    m_MyNumberFormatting.EnableSmallReplacement = NumberFormat.EnableSmallReplacement;
                    m_MyNumberFormatting.EnableZeroReplacement = NumberFormat.EnableZeroReplacement;
                    m_MyNumberFormatting.ReplaceSmallBy = NumberFormat.ReplaceSmallBy;
                    m_MyNumberFormatting.SmallThreshold = NumberFormat.ReplaceSmallThreshold;
                    m_MyNumberFormatting.ReplaceZeroBy = NumberFormat.ReplaceZeroBy;
                    m_MyNumberFormatting.PercentageSign = NumberFormat.ShowPercentageSign;
                    m_MyNumberFormatting.Parenthesis = NumberFormat.WrapTextWithParenthesis;
                }
                else
                {
                    m_MyNumberFormatting = new NumberFormatting(NodeNumberFormat);
                }

                // Implicit defaults to false here, so FixImplicit changes codes only when the
                // import sets Implicit to true.
                this.FixImplicit();
                this.FixAdvancedOptions();
            }

            private void FromAdvancedOptions(XmlNode Node)
            {
                XmlAttributeCollection collNodes = Node.Attributes;
                for (int i = 0; i < collNodes.Count; i++)
                {
                    // Each attribute becomes one key, with its name as in the XML and its value as
                    // a string.
                    m_MyAdvancedOptions.Add(collNodes[i].Name, collNodes[i].Value);
                }
            }

            /// <summary>
            /// For implicit totals only: the main code is looked up by identifier in the default
            /// list and that entry's Row and Column codes are copied. For example, main code 101
            /// gets row code 1 and column code 9.
            /// </summary>
            private void FixImplicit()
            {
                if (!m_isTotalImplicit) return;

                int code = this[eSubCalculationIndex.main].CalculationCode;
                ICalculationCollection totalCollection = CalculationFactory.GetDefaultCollection();
                ICalculation calc = totalCollection.GetFromUniqueIdentifier(code.ToString());

                // Codes with no default entry, such as 500, keep whatever Row and Column codes
                // were read.
                if (calc == null) return;
                this[eSubCalculationIndex.Row].CalculationCode = calc[eSubCalculationIndex.Row].CalculationCode;
                this[eSubCalculationIndex.Column].CalculationCode = calc[eSubCalculationIndex.Column].CalculationCode;

            }

            /// <summary>
            /// Only Digits and PercentageSign change. Percentages get 1 digit and a percent sign,
            /// counts keep the NumberFormatting defaults, and every other code gets 1 digit.
            /// </summary>
            private void SetDefaultNumberFormatting()
            {
                if (IsPercentage(this[eSubCalculationIndex.main].CalculationCode))
                {
                    m_MyNumberFormatting.PercentageSign = true;
                    m_MyNumberFormatting.Digits = 1;
                }
                else
                {
                    if (!IsCount(this[eSubCalculationIndex.main].CalculationCode)) m_MyNumberFormatting.Digits = 1;
                }
            }

            /// <summary>
            /// Makes one option a bool. A missing key gets the default, an empty string becomes the
            /// default, any other value goes through Converter.ToBoolean, and a conversion that
            /// throws falls back to the default. For example, ShowNormal="" becomes true.
            /// </summary>
            private void AddAdvancedOptions(string key, bool defaultValue)
            {
                if (m_MyAdvancedOptions.ContainsKey(key))
                {
                    if (m_MyAdvancedOptions[key].ToString() == string.Empty)
                    {
                        m_MyAdvancedOptions[key] = defaultValue;
                    }
                    else
                    {
                        try
                        {
                            m_MyAdvancedOptions[key] = Converter.ToBoolean(m_MyAdvancedOptions[key]);
                        }
                        catch
                        {
                            m_MyAdvancedOptions[key] = defaultValue;
                        }
                    }
                }
                else m_MyAdvancedOptions.Add(key, defaultValue);
            }

            private void AddAdvancedOptions(string key, double defaultValue)
            {
                if (m_MyAdvancedOptions.ContainsKey(key))
                {
                    if (m_MyAdvancedOptions[key].ToString() == string.Empty)
                    {
                        m_MyAdvancedOptions[key] = defaultValue;
                    }
                    else
                    {
                        try
                        {
                            m_MyAdvancedOptions[key] = Converter.ToDouble(m_MyAdvancedOptions[key].ToString());
                        }
                        catch
                        {
                            m_MyAdvancedOptions[key] = defaultValue;
                        }
                    }
                }
                else m_MyAdvancedOptions.Add(key, defaultValue);
            }

            /// <summary>
            /// Same rules with Converter.ToInt. WhereShown, Type, Base and Against are stored as
            /// ints through this overload.
            /// </summary>
            private void AddAdvancedOptions(string key, int defaultValue)
            {
                if (m_MyAdvancedOptions.ContainsKey(key))
                {
                    if (m_MyAdvancedOptions[key].ToString() == string.Empty)
                    {
                        m_MyAdvancedOptions[key] = defaultValue;
                    }
                    else
                    {
                        try
                        {
                            m_MyAdvancedOptions[key] = Converter.ToInt(m_MyAdvancedOptions[key].ToString());
                        }
                        catch
                        {
                            m_MyAdvancedOptions[key] = defaultValue;
                        }
                    }
                }
                else m_MyAdvancedOptions.Add(key, defaultValue);
            }

            private void FixAdvancedOptions()
            {
                // Chooses one option set from the main code; the four groups do not overlap. Other
                // codes get no options added, so any options read from XML stay as strings.
                int nCodeCalculation = this[eSubCalculationIndex.main].CalculationCode;

                if (IsStandardError(nCodeCalculation) ||
                    IsInterval(nCodeCalculation) ||
                    IsCIOnMean(nCodeCalculation))
                {
                    // Standard errors, intervals and confidence intervals share one option:
                    // Percentage, default 95.
                    this.FixAdvancedOptionsStandardError();
                }
                else if (IsKhi2(nCodeCalculation))
                {
                    this.FixAdvancedOptionsKhi2();
                }
                else if (IsSignificance(nCodeCalculation))
                {
                    this.FixAdvancedOptionsSignificance();
                }
                else if (IsColumnSignificance(nCodeCalculation))
                {
                    this.FixAdvancedOptionsColumnSignificance();
                }
            }

            private void FixAdvancedOptionsStandardError()
            {
                this.AddAdvancedOptions(OPT_PERCENTAGE, 95d);
            }


            private void FixAdvancedOptionsKhi2()
            {
                // Dependent and Independent are added as empty strings and, unlike the other
                // options, are never converted.
                if (!m_MyAdvancedOptions.ContainsKey(OPT_DEPENDENT))
                {
                    m_MyAdvancedOptions.Add(OPT_DEPENDENT, "");
                }

                if (!m_MyAdvancedOptions.ContainsKey(OPT_INDEPENDENT))
                {
                    m_MyAdvancedOptions.Add(OPT_INDEPENDENT, "");
                }
                this.AddAdvancedOptions(OPT_THRESHOLD, 95d);
            }

            private void FixAdvancedOptionsSignificance()
            {
                // Significance and test value get the shared thresholds plus StdDevKnown, default
                // false.
                this.FixAdvancedOptionsSignicanceShared();
                this.AddAdvancedOptions(OPT_STD_DEV_KNOWN, false);
            }

            private void FixAdvancedOptionsColumnSignificance()
            {
                // Column significance gets the shared thresholds plus ten more options.
                // StudentDegrees is a double with default 20, and JSON pairs it with Student in a
                // single array.
                this.FixAdvancedOptionsSignicanceShared();

                this.AddAdvancedOptions(OPT_VS_TOTAL, true);
                this.AddAdvancedOptions(OPT_MINUS, false);
                this.AddAdvancedOptions(OPT_WHERE_SHOWN, 0);
                this.AddAdvancedOptions(OPT_TYPE, 0);
                this.AddAdvancedOptions(OPT_BASE, 0);
                this.AddAdvancedOptions(OPT_SHOW_LOW, false);
                this.AddAdvancedOptions(OPT_SHOW_NORMAL, true);
                this.AddAdvancedOptions(OPT_SHOW_HIGH, false);
                this.AddAdvancedOptions(OPT_STUDENT, false);
                this.AddAdvancedOptions(OPT_STUDENT_DEGREES, 20d);
            }

            private void FixAdvancedOptionsSignicanceShared()
            {
                // Thresholds shared by both significance kinds: Against int 0, Display double 5,
                // Low 90, Normal 95 and High 99.
                this.AddAdvancedOptions(OPT_AGAINST, 0);
                this.AddAdvancedOptions(OPT_DISPLAY, 5d);
                this.AddAdvancedOptions(OPT_LOW, 90d);
                this.AddAdvancedOptions(OPT_NORMAL, 95d);
                this.AddAdvancedOptions(OPT_HIGH, 99d);
            }

            /// <summary>
            /// Nom du calcul.
            /// </summary>
            public string Name
            {
                get { return m_strName; }
                set
                {
                    // Assigning the translated caption keeps the stored key. For example, if
                    // m_strName is calcMean and it translates to Mean, setting Name to Mean
                    // changes nothing.
                    if (this.GetDisplayName() == value)
                    {
                        return;
                    }
                    m_strName = value;
                }
            }

            /// <summary>
            /// Est un calcul de croisés.
            /// </summary>
            public bool IsCrossTab
            {
                get { return m_isCrossTab; }
                set { m_isCrossTab = value; }
            }

            /// <summary>
            /// Est un calcul de ligne.
            /// </summary>
            public bool IsRow
            {
                get { return m_isRow; }
                set { m_isRow = value; }
            }

            /// <summary>
            /// Est un calcul de colonne.
            /// </summary>
            public bool IsColumn
            {
                get { return m_isColumn; }
                set { m_isColumn = value; }
            }

            /// <summary>
            /// Est un total implicite.
            /// </summary>
            public bool IsTotalImplicit
            {
                get { return m_isTotalImplicit; }
                set { m_isTotalImplicit = value; }
            }

            /// <summary>
            /// Est sélectionnée.
            /// </summary>
            public bool IsSelected
            {
                get { return m_isSelected; }
                set { m_isSelected = value; }
            }

            /// <summary>
            /// Est caché.
            /// </summary>
            public bool IsHidden
            {
                get { return m_isHidden; }
                set { m_isHidden = value; }
            }

            /// <summary>
            /// Type d'affichage du calcul
            /// </summary>
            public eCalculationDisplayType Display
            {
                get { return m_nDisplay; }
                set { m_nDisplay = value; }
            }

            /// <summary>
            /// Renvoi, le script associé au calcul
            /// </summary>
            public string Script
            {
                get { return m_strScript; }
                set { m_strScript = value; }
            }

            public ISubCalculation this[eSubCalculationIndex Index]
            {
                // The enum is cast to int to index the ArrayList. The setter accepts any
                // ISubCalculation, but ToAVSCalculation casts each slot to SubCalculation.
                get { return (ISubCalculation)m_arrSubCalculations[(int)Index]; }
                set { m_arrSubCalculations[(int)Index] = value; }
            }

            /// <summary>
            /// Renvoi un calcul du type voulu.
            /// </summary>
            /// <returns>Un calcul du type choisi.</returns>
            public eCalculationType GetCalculationType()
            {
                // Ranges on the main code: below 100 flat, 100-199 cross, 200-299 flat, 300-449
                // cross, 450-499 flat, 500-710 cross, and 711 and above flat. For example, 215 is
                // flat, 314 is cross and 500 is cross. Negative codes pass the first test and are
                // flat.
                int nCode = this[eSubCalculationIndex.main].CalculationCode;

                if (nCode < CALC_CROSS_COUNT) return eCalculationType.Flat;
                if (nCode < 200) return eCalculationType.Cross;

                if (nCode < 300) return eCalculationType.Flat;
                if (nCode < 400) return eCalculationType.Cross;
                if (nCode < 450) return eCalculationType.Cross;
                
                if (nCode < CALC_CROSS_KHI2) return eCalculationType.Flat;
                if (nCode < 701) return eCalculationType.Cross;
                if (nCode < 711) return eCalculationType.Cross;
                if (nCode >= 711) return eCalculationType.Flat;
                return eCalculationType.Flat;
            }

            /// <summary>
            /// Formattage de number.
            /// </summary>
            public INumberFormatting NumberFormatting
            {
                get { return m_MyNumberFormatting; }
                set { m_MyNumberFormatting = value; }
            }

            /// <summary>
            /// Renvoi le calcul au format le contrôle avs.
            /// </summary>
            /// <returns>Un objet sous-calcul du contrôle avs.</returns>
            public DorreVan.Calculation ToAVSCalculation()
            {
                DorreVan.Calculation MyCalculation = new DorreVan.Calculation();
                
                // The caption is the translated name, and each flag is sent as 1 or 0.
                MyCalculation.strCaption = GetDisplayName();
                MyCalculation.isCrossTab = m_isCrossTab ? 1 : 0;
                MyCalculation.isTotalRow = m_isRow ? 1 : 0;
                MyCalculation.isTotalColumn = m_isColumn ? 1 : 0;
                MyCalculation.isTotalImplicit = m_isTotalImplicit ? 1 : 0;
                MyCalculation.isHidden = m_isHidden ? 1 : 0;
                MyCalculation.strScript = m_strScript;

                // Copies the three slots to Subs[1], Subs[2] and Subs[3], because the DorreVan
                // side is indexed from 1.
                for (int i = 0; i < m_arrSubCalculations.Count; i++)
                {
                    // Pour un calcul à plat, seul le calcul [0] doit être copié.
                    int j = i; 
                    // Example: for flat code 200, all three Subs get the code and properties of
                    // slot 0. A cross code copies each slot to its own Subs entry.
                    if (GetCalculationType() == eCalculationType.Flat) j = 0;

                    MyCalculation.Subs[i + 1].CopyObject(
                        ((SubCalculation)m_arrSubCalculations[j]).ToAVSSubCalculation());
                }

                // Orientation and digits are narrowed to short; the default of -1 digits passes
                // through unchanged.
                MyCalculation.isRankingActive = m_MyRankingOptions.IsActivate ? 1 : 0;
                MyCalculation.nRankingType = (short)m_MyRankingOptions.Orientation;
                MyCalculation.isRankingAscending = m_MyRankingOptions.IsAscending ? 1 : 0;
                MyCalculation.nRankingSignificantDigits = (short)m_MyRankingOptions.SignificantDigit;

                MyCalculation.ConditionalFormattings.CopyObject(
                    m_MyConditionalFormattings.ToAVSConditionalFormattings());

                // All options go as one string of key="value" pairs built by GetAdvancedOptions.
                MyCalculation.strAdvancedOptions = this.GetAdvancedOptions();

                // isUseDefault is always 0, so the calculation's own number format is always sent.
                MyCalculation.Formatting.isUseDefault = 0;
                MyCalculation.Formatting.nDigits = (short)m_MyNumberFormatting.Digits;
                MyCalculation.Formatting.isPercentage = m_MyNumberFormatting.PercentageSign ? 1 : 0;
                MyCalculation.Formatting.isParenthesis = m_MyNumberFormatting.Parenthesis ? 1 : 0;
                MyCalculation.Formatting.isBlankForZero = m_MyNumberFormatting.EnableZeroReplacement ? 1 : 0;
                MyCalculation.Formatting.strBlank = m_MyNumberFormatting.ReplaceZeroBy;
                MyCalculation.Formatting.isBlankForSmall = m_MyNumberFormatting.EnableSmallReplacement ? 1 : 0;
                MyCalculation.Formatting.dSmallThreshold = m_MyNumberFormatting.SmallThreshold;
                MyCalculation.Formatting.strSmallBlank = m_MyNumberFormatting.ReplaceSmallBy;


                return MyCalculation;
            }

            /// <summary>
            /// Renvoi le nom d'affichage catpionné si le nom est un code.
            /// </summary>
            /// <returns>Nom du calcul.</returns>
            public string GetDisplayName()
            {
                MelveZo.Translation Translation = MelveZo.AppContext.GetTranslation();
                string strText = Translation[m_strName];
                // An empty translation falls back to the raw name, so literal captions pass
                // through unchanged.
                if (strText == string.Empty) return m_strName;
                else return strText;
            }

            /// <summary>
            /// Compares the runtime type name, so only System.Boolean values match; null returns
            /// false.
            /// </summary>
            private bool IsBoolean(object o)
            {
                if (o == null) return false;
                return (o.GetType().Name == "Boolean");
            }

            /// <summary>
            /// Only System.Double values match; ints stored by the int overload do not.
            /// </summary>
            private bool IsDouble(object o)
            {
                if (o == null) return false;
                return (o.GetType().Name == "Double");
            }

            private string GetAdvancedOptions()
            {
                StringBuilder MyReturned = new StringBuilder();
                // Writes key="value" followed by a space for each option, with booleans as 1 or 0.
                // For example, vsTotal true and Minus false give vsTotal="1" Minus="0". Pairs come
                // in Hashtable enumeration order, which need not be insertion order.
                foreach (object obj in m_MyAdvancedOptions.Keys)
                {
                    object objectValue = m_MyAdvancedOptions[obj];

                    if (this.IsBoolean(objectValue))
                    {
                        objectValue = ((bool)objectValue) ? 1 : 0;
                    }
                    MyReturned.AppendFormat("{0}=\"{1}\" ", obj.ToString(), objectValue.ToString());
                }
                return MyReturned.ToString();
            }

            /// <summary>
            /// Ranking options.
            /// </summary>
            public IRankingOptions RankingOptions
            {
                get { return m_MyRankingOptions; }
                set { m_MyRankingOptions = value; }
            }

            /// <summary>
            /// Options avancées.
            /// </summary>
            public Hashtable AdvancedOptions
            {
                // Exposes the live table. Entries added through it are not converted, because
                // FixAdvancedOptions runs only from the constructors and readers.
                get { return m_MyAdvancedOptions; }
                set { m_MyAdvancedOptions = value; }
            }

            /// <summary>
            /// Mise en forme conditionnelle.
            /// </summary>
            public IConditionalFormattingCollection ConditionalFormattings
            {
                get { return m_MyConditionalFormattings; }
                set { m_MyConditionalFormattings=value; }
            }

            /// <summary>
            /// Renvoi le XML de l'objet calcul.
            /// </summary>
            /// <returns>Xml du calcul.</returns>
            public string ToXml(ref IXTabDefinitionContext Context)
            {
                // Writes the element that the native FromXml reads: attributes first, then the
                // optional children in a fixed order.
                StringBuilder MyStringBuilder = new StringBuilder();
                MyStringBuilder.Append("<" + eXmlMap.CALCULATION);
                MyStringBuilder.Append(
                    Converter.GetXmlAttribute(eXmlMap.CALCULATION_NAME, m_strName));
                MyStringBuilder.Append(
                    Converter.GetXmlAttribute(eXmlMap.CALCULATION_SELECTED, m_isSelected));

                // Display, the four flags and Hidden are written only when they differ from the
                // field initializers. The native reader falls back to the same values, so reading
                // the output back restores them.
                if (m_nDisplay != eCalculationDisplayType.Table)
                {
                    MyStringBuilder.Append(
                        Converter.GetXmlAttribute(eXmlMap.CALCULATION_DISPLAY, (int)m_nDisplay));
                }

                if (!m_isCrossTab) MyStringBuilder.Append(
                    Converter.GetXmlAttribute(eXmlMap.CALCULATION_IS_CROSS_TAB, m_isCrossTab));

                if (!m_isRow) MyStringBuilder.Append(
                    Converter.GetXmlAttribute(eXmlMap.CALCULATION_IS_ROW, m_isRow));

                if (!m_isColumn) MyStringBuilder.Append(
                    Converter.GetXmlAttribute(eXmlMap.CALCULATION_IS_COLUMN, m_isColumn));

                if (!m_isTotalImplicit)MyStringBuilder.Append(
                    Converter.GetXmlAttribute(eXmlMap.CALCULATION_IMPLICIT, m_isTotalImplicit));

                if (m_isHidden) MyStringBuilder.Append(
                    Converter.GetXmlAttribute(eXmlMap.CALCULATION_IS_HIDDEN, m_isHidden));

                string strSubCalc = string.Empty;

                // With default properties and implicit totals, the CalcCode attribute alone is
                // enough, because FixImplicit rebuilds the Row and Column codes on load. Otherwise
                // all three SubCalc elements are written and CalcCode is omitted.
                if (this.IsDefaultSubCalculations())
                {
                    MyStringBuilder.Append(
                        Converter.GetXmlAttribute(eXmlMap.CALCULATION_CODE, this[eSubCalculationIndex.main].CalculationCode));
                }
                else
                {
                    strSubCalc = this[eSubCalculationIndex.main].ToXml(ref Context);
                    strSubCalc += this[eSubCalculationIndex.Row].ToXml(ref Context);
                    strSubCalc += this[eSubCalculationIndex.Column].ToXml(ref Context);
                }

                string strRanking = m_MyRankingOptions.ToXml();
                string strConditionalFormattings = m_MyConditionalFormattings.ToXml();

                string strScript = string.Empty;
                if (m_strScript.Length > 0)
                {
                    // The script is HTML-encoded so it can be stored as element text.
                    strScript = "<" + eXmlMap.SCRIPT + ">" + Converter.HTMLEncode(m_strScript) + "</" + eXmlMap.SCRIPT + ">";
                }

                // Values are written with their own ToString, so booleans appear here as True or
                // False, not in the 1 or 0 form sent to DorreVan.
                string strOptions = this.GetAdvancedOptionsAsXml();

                string strNumberFormat = m_MyNumberFormatting.ToXml();

                // The element is self-closing when no child produced text. Otherwise the children
                // follow in the order SubCalc, Ranking, ConditionalFormattings, Option, Script,
                // CellFormat.
                if (strSubCalc.Length > 0 ||
                    strRanking.Length > 0 ||
                    strConditionalFormattings.Length > 0 ||
                    strOptions.Length > 0 ||
                    strScript.Length > 0 ||
                    strNumberFormat.Length > 0)
                {
                    MyStringBuilder.Append(">");
                    MyStringBuilder.Append(strSubCalc);
                    MyStringBuilder.Append(strRanking);
                    MyStringBuilder.Append(strConditionalFormattings);
                    MyStringBuilder.Append(strOptions);
                    MyStringBuilder.Append(strScript);
                    MyStringBuilder.Append(strNumberFormat);
                    MyStringBuilder.Append("</" + eXmlMap.CALCULATION + ">");
                }
                else
                {
                    MyStringBuilder.Append("/>");
                }
                return MyStringBuilder.ToString();
            }

            /// <summary>
            /// Renvoi l'indentificateur unique du calcul.
            /// </summary>
            /// <returns>L'indentificateur unique.</returns>
            public string UniqueIdentifier
            {
                // Text form of m_nId. Calculation(int) and FixImplicit search for it using
                // Code.ToString() and code.ToString().
                get { return m_nId.ToString(); }
            }

            /// <summary>
            /// Renvoi le XML de l'objet calcul.
            /// </summary>
            /// <returns>Xml du calcul.</returns>
            public string ToXml()
            {
                IXTabDefinitionContext context = XTabFactory.GetDefaultDefinitionContext();
                return ToXml(ref context);
            }

            /// <summary>
            /// Renvoi le XML des options avancées.
            /// </summary>
            /// <returns>Xml du noeuds des options avancées.</returns>
            private string GetAdvancedOptionsAsXml()
            {
                // With no options there is no Option element at all, so the calculation element
                // can stay self-closing.
                if (m_MyAdvancedOptions.Count == 0) return string.Empty;

                StringBuilder MyReturned = new StringBuilder();
                MyReturned.Append("<" + eXmlMap.ADVANCED_OPTIONS);

                foreach (object obj in m_MyAdvancedOptions.Keys)
                {
                    MyReturned.Append(
                        Converter.GetXmlAttribute(obj.ToString(), m_MyAdvancedOptions[obj].ToString())
                    );
                }
                MyReturned.Append("/>");

                return MyReturned.ToString();
            }

            private bool IsDefaultSubCalculations()
            {
                // Row and Column codes are not compared; only the properties and the implicit flag
                // decide, because implicit totals are recomputed on load.
                if (!this[eSubCalculationIndex.main].Properties.IsDefault()) return false;
                if (!this[eSubCalculationIndex.Row].Properties.IsDefault()) return false;
                if (!this[eSubCalculationIndex.Column].Properties.IsDefault()) return false;
                if (!m_isTotalImplicit) return false;

                return true;
            }


            /// <summary>
            /// Renvoi le JSON de l'objet Calculation.
            /// </summary>
            /// <returns>JSON of the calculation object.</returns>
            public string ToJSON(JSONCalculationSettings JSONSettings)
            {
                JSONBuilder json = new JSONBuilder();
                json.OpenObject();
                {
                    // The object holds name, code, table and chart flags from Display, then
                    // properties and flags that differ from a template, totals for cross
                    // calculations, the dimension, and optional ranking, formatting and option
                    // objects.
                    json.Append("name", GetDisplayName());
                    json.Append("code", (double)this[eSubCalculationIndex.main].CalculationCode);
                    // Example: Display Table gives table true and chart false, and TableAndChart
                    // makes both true.
                    json.Append("table", Display == eCalculationDisplayType.TableAndChart || 
                                         Display == eCalculationDisplayType.Table);
                    json.Append("chart", Display == eCalculationDisplayType.TableAndChart ||
                                         Display == eCalculationDisplayType.Chart);
                    string calcType = (GetCalculationType() == eCalculationType.Flat) ? "flat" : "cross";
                    // The template comes from the standard list by code. Calculation(int) does not
                    // set the flags, so they are compared with true, true, true, true and Hidden
                    // false. Building it uses a new identifier and may trigger the first database
                    // load.
                    Calculation defaultCal = new Calculation(this[eSubCalculationIndex.main].CalculationCode);

                    // Properties of the main slot are compared with their default values.
                    json.Append(this[eSubCalculationIndex.main].Properties, eJSONItemPropertyCompare.DefaultValue);
                    json.AppendIfDifferent("hidden", this.IsHidden, defaultCal.IsHidden);
                    json.AppendIfDifferent("displayAtIntersection", this.IsCrossTab, defaultCal.IsCrossTab);
                    json.AppendIfDifferent("displayInRows", this.IsRow, defaultCal.IsRow);
                    json.AppendIfDifferent("displayInColumns", this.IsColumn, defaultCal.IsColumn);
                    json.AppendIfDifferent("totalImplicit", this.IsTotalImplicit, defaultCal.IsTotalImplicit);


                    if (GetCalculationType() == eCalculationType.Cross)
                    {
                        // Totals are written only for cross calculations, each as an object with
                        // the slot's code and properties.
                        string rowTotal = ToJSONTotalIn(this[eSubCalculationIndex.Row]);
                        if (rowTotal != String.Empty) json.Append("totalInRows", rowTotal, false);

                        string colTotal = ToJSONTotalIn(this[eSubCalculationIndex.Column]);
                        if (colTotal != String.Empty) json.Append("totalInColumns", colTotal, false);
                    }

                    json.Append("dimension", calcType);



                    // Ranking, conditional formattings and number formatting are nested only when
                    // they produce text. An inactive ranking and an empty conditional list produce
                    // none.
                    string rankingOptions = this.RankingOptions.ToJSON();
                    if (rankingOptions != string.Empty) json.Append("ranking", rankingOptions, false);

                   
                    string condFormattings = this.ConditionalFormattings.ToJSON();
                    if (condFormattings != string.Empty) json.Append("conditionalFormattings", condFormattings, false);


                    string numberFormatting = this.NumberFormatting.ToJSON();
                    if (numberFormatting != string.Empty) json.Append("numberFormatting", numberFormatting, false);

                    // Options are included only for codes in the option groups, whatever the table
                    // holds.
                    if(CalculationFactory.HasAdvancedOptions(this[eSubCalculationIndex.main].CalculationCode) )
                    {
                        JSONBuilder advancedOptions = this.ToJSONAdvancedOptions();
                        json.Append("advancedOptions", advancedOptions);
                    }


                }
                json.CloseObject();
                return json.ToString();
            }

            private string AdvancedOptionsNameForJSON(string Name)
            {
                // Lowers only the first character. For example, StdDevKnown becomes stdDevKnown
                // and vsTotal stays vsTotal. The name must not be empty.
                int l = Name.Length;
                return Name.Substring(0, 1).ToLower() + Name.Substring(1, l - 1);
            }

            ///<summary>
            /// Renvoi le JSON des options avancées.
            /// </summary>
            /// <returns>JSON for the options of the calculations.</returns>
            private JSONBuilder ToJSONAdvancedOptions()
            {
                JSONBuilder json = new JSONBuilder();
                json.OpenObject();
                {
                    // Student and StudentDegrees are skipped here and written once after the loop
                    // as a single entry.
                    foreach (string key in m_MyAdvancedOptions.Keys)
                    {
                        if (key == CalculationFactory.OPT_STUDENT || key == CalculationFactory.OPT_STUDENT_DEGREES) continue;

                        string keyName = AdvancedOptionsNameForJSON(key);
                        object value = m_MyAdvancedOptions[key];
                        // The value's type chooses the JSON type: bool first, then double, then
                        // any other number as an int cast to double, then string. Dependent and
                        // Independent stay strings.
                        if (this.IsBoolean(value))
                        {
                            json.Append(keyName, (bool)value);
                        }
                        else if (this.IsDouble(value))
                        {
                            json.Append(keyName, Converter.ToDouble(value.ToString()));
                        }
                        else if (MelveZo.MathUsefull.IsNumber(value))
                        {
                            json.Append(keyName, (double)Converter.ToInt(value));
                        }
                        else
                        {
                            json.Append(keyName, value.ToString());
                        }
                    }

                    // The options Student and StudentDegrees must create only one object StudentDegree as a JSON array
                    if (m_MyAdvancedOptions.ContainsKey(CalculationFactory.OPT_STUDENT) &&
                        m_MyAdvancedOptions.ContainsKey(CalculationFactory.OPT_STUDENT_DEGREES))
                    {

                        // Example: Student false and StudentDegrees 20 give studentDegrees as the
                        // array of false and 20. Both keys must be present, otherwise nothing is
                        // written.
                        bool student = Converter.ToBoolean(m_MyAdvancedOptions[CalculationFactory.OPT_STUDENT]);
                        double studentValue = Converter.ToDouble(m_MyAdvancedOptions[CalculationFactory.OPT_STUDENT_DEGREES].ToString());

                        ArrayList studentDegree = new ArrayList();
                        studentDegree.Add(student);
                        studentDegree.Add(studentValue);

                        json.Append(AdvancedOptionsNameForJSON(CalculationFactory.OPT_STUDENT_DEGREES), studentDegree);
                    }

                }
                json.CloseObject();
                return json;
            }

            private string ToJSONTotalIn(ISubCalculation SubCalculation)
            {
                JSONBuilder json = new JSONBuilder();

                json.OpenObject();  //rowTotal{}
                {
                    // The object holds the slot's code and its properties compared with default
                    // values.
                    json.Append("code", (double) SubCalculation.CalculationCode);
                    json.Append(SubCalculation.Properties, eJSONItemPropertyCompare.DefaultValue);
                }
                json.CloseObject();

                return json.ToString();
            }

            /// <summary>
            /// Renvoi une copie tronquée de l'objet calcul. 
            /// </summary>
            /// <returns>Une copie tronquée de l'objet calcul.</returns>
            public ICalculation Clone()
            {
                // new Calculation() takes a fresh identifier, but m_nId is overwritten below, so
                // the clone shares the source's UniqueIdentifier.
                Calculation MyReturned = new Calculation();
                MyReturned.m_MyAdvancedOptions = new Hashtable();

                // Keys and values go into a new Hashtable, so adding or removing options on the
                // clone leaves the source table unchanged.
                foreach (object obj in m_MyAdvancedOptions.Keys)
                {
                    MyReturned.m_MyAdvancedOptions.Add(obj, m_MyAdvancedOptions[obj]);
                }
                
                MyReturned.m_MyConditionalFormattings =m_MyConditionalFormattings.Clone();
                MyReturned.m_MyRankingOptions = m_MyRankingOptions.Clone();


                MyReturned.m_arrSubCalculations = new ArrayList();
                // Sub-calculations, ranking, conditional formattings and number formatting are
                // copied through their own Clone methods.
                MyReturned.m_arrSubCalculations.Add(this[eSubCalculationIndex.main].Clone());
                MyReturned.m_arrSubCalculations.Add(this[eSubCalculationIndex.Row].Clone());
                MyReturned.m_arrSubCalculations.Add(this[eSubCalculationIndex.Column].Clone());


                MyReturned.m_isColumn = m_isColumn;
                MyReturned.m_isCrossTab = m_isCrossTab;
                MyReturned.m_isHidden = m_isHidden;
                MyReturned.m_isRow = m_isRow;
                MyReturned.m_isSelected = m_isSelected;
                MyReturned.m_isTotalImplicit = m_isTotalImplicit;

                MyReturned.m_nDisplay = m_nDisplay;
                MyReturned.m_nId = m_nId;
                MyReturned.m_strName = m_strName;
                MyReturned.m_strScript = m_strScript;
                MyReturned.m_MyNumberFormatting = m_MyNumberFormatting.Clone();

                return MyReturned;
            }
        }

        /// <summary>
        /// Objet représentant un sous-calcul.
        /// </summary>
        [Serializable]
        private class SubCalculation : ISubCalculation
        {
            private eSubCalculationIndex m_nIndex;
            private int m_nCalculationCode;
            /// <summary>
            /// Starts with the default item properties. ToXml nests them only once they are no
            /// longer default.
            /// </summary>
            private IItemProperties m_MyMainProps = ItemPropertiesFactory.GetDefault();

            public SubCalculation(eSubCalculationIndex Index, int CalculationCode)
            {
                m_nIndex = Index;
                m_nCalculationCode = CalculationCode;
            }

            public SubCalculation(XmlNode Node, IXTabDefinitionContext Context)
            {
                // Native SubCalc reader. The Id and CalcCode attributes fall back to the
                // zero-initialised fields, and only the first LSWU child is read; the return ends
                // the scan there.
                XmlAttributeCollection collNodes= Node.Attributes;

                // Id du sous-calcul
                m_nIndex = (eSubCalculationIndex)Converter.GetXmlValue((int)m_nIndex, collNodes[eXmlMap.SUB_CALCULATION_ID]);

                // Code du calcul
                m_nCalculationCode = Converter.GetXmlValue(m_nCalculationCode, collNodes[eXmlMap.SUB_CALCULATION_CODE]);

                // Descente dans l'arbre
                for (int i = 0; i < Node.ChildNodes.Count; i++)
                {
                    XmlNode MyNode = Node.ChildNodes[i];

                    if (MyNode.Name == "LSWU")
                    {
                        m_MyMainProps = ItemPropertiesFactory.FromXml(MyNode, Context);
                        return;
                    }
                }
            }

            public SubCalculation(XmlNode Node, eSubCalculationIndex Index,ref IXTabDefinitionContext Context,ref IPortfolioReport Report)
            {
                // Import reader. The index comes from the element name the caller matched (C0, C1
                // or C2), not from an attribute, and a missing CalcCode gives 0.
                m_nIndex = Index;

                // Code du calcul
                m_nCalculationCode = Converter.GetXmlValue(m_nCalculationCode, Node.Attributes[eXmlMap.CALCULATION_CODE]);

                // Descente dans l'arbre
                for (int i = 0; i < Node.ChildNodes.Count; i++)
                {
                    XmlNode MyNode = Node.ChildNodes[i];

                    if (MyNode.Name == "LSWU")
                    {
                        m_MyMainProps = ItemPropertiesFactory.FromXml(MyNode,ref Context,ref Report);
                        return;
                    }
                }
            }
            public eSubCalculationIndex Index
            {
                get { return m_nIndex; }
            }

            /// <summary>
            /// Renvoi le code du calcul.
            /// </summary>
            public int CalculationCode
            {
                get { return m_nCalculationCode; }
                set { m_nCalculationCode = value; }
            }

            public IItemProperties Properties
            {
                get { return m_MyMainProps; }
                set { m_MyMainProps = value; }
            }
           
            /// <summary>
            /// Renvoi le sous-calcul au format le contrôle avs.
            /// </summary>
            /// <returns>Un objet sous-calcul du contrôle avs.</returns>
            public DorreVan.SubCalculation ToAVSSubCalculation()
            {
                DorreVan.SubCalculation MyCalculation = new DorreVan.SubCalculation();
                // Sends the code and the four identifiers read from the item properties.
                MyCalculation.nCalcCode = m_nCalculationCode;
                MyCalculation.lswuRun.lSubPopulationId = m_MyMainProps.SubPopulationId;
                MyCalculation.lswuRun.lUniverseId = m_MyMainProps.UniverseId;
                MyCalculation.lswuRun.lWeightingId = m_MyMainProps.WeightingId;
                MyCalculation.lswuRun.nLevel = m_MyMainProps.LevelId;
                return MyCalculation;
            }

            /// <summary>
            /// Renvoi le XML de l'objet Sous calcul.
            /// </summary>
            /// <returns>Xml du calcul.</returns>
            public string ToXml(ref IXTabDefinitionContext Context)
            {
                StringBuilder MyStringBuilder = new StringBuilder();

                // Id and CalcCode are always written. Properties are nested only when they are not
                // default.
                MyStringBuilder.Append("<" + eXmlMap.SUB_CALCULATION);
                    MyStringBuilder.Append(
                        Converter.GetXmlAttribute(eXmlMap.SUB_CALCULATION_ID, (int)m_nIndex));
                    MyStringBuilder.Append(
                        Converter.GetXmlAttribute(eXmlMap.SUB_CALCULATION_CODE, m_nCalculationCode));

                if(m_MyMainProps.IsDefault())
                {
                    MyStringBuilder.Append("/>");
                }
                else
                {   
                    MyStringBuilder.Append(">");
                        MyStringBuilder.Append(this.m_MyMainProps.ToXml(ref Context));
                    MyStringBuilder.Append("</" + eXmlMap.SUB_CALCULATION + ">");
                }
                return MyStringBuilder.ToString();
            }

            /// <summary>
            /// Renvoi le XML de l'objet Sous calcul.
            /// </summary>
            /// <returns>Xml du calcul.</returns>
            public string ToXml()
            {
                IXTabDefinitionContext context = XTabFactory.GetDefaultDefinitionContext();
                return ToXml(ref context);
            }

            ///<summary>
            ///Renvoi une copie tronquée de l'objet calcul.
            ///</summary>
            ///<returns>Une copie tronquée de l'objet calcul.</returns>
            public ISubCalculation Clone()
            {
                // The object initializer can set the private field because it runs inside the
                // class. The properties are cloned, so the copy can be changed without affecting
                // the source.
                return new SubCalculation(m_nIndex, m_nCalculationCode) { m_MyMainProps = m_MyMainProps.Clone() };

            }
        }


        /// <summary>
        /// Collection d'objet mise en forme conditionnelle.
        /// </summary>
        [Serializable]
        private class ConditionalFormattingCollection : BasicListBase<IConditionalFormatting>, IConditionalFormattingCollection
        {
            public ConditionalFormattingCollection()
            { }

            /// <summary>
            /// Keeps only Conditional children; other nodes are ignored.
            /// </summary>
            public ConditionalFormattingCollection(XmlNode Node)
            {
                for (int i = 0; i < Node.ChildNodes.Count; i++)
                {
                    XmlNode MyNode = Node.ChildNodes[i];
                    if (MyNode.Name == eXmlMap.CONDITIONAL_FORMATTING)
                    {
                        this.Add(new ConditionalFormatting(MyNode));
                    }
                }
            }


            public ConditionalFormattingCollection(XmlNode Node, ref IPortfolioReport Report)
            {
                for (int i = 0; i < Node.ChildNodes.Count; i++)
                {
                    XmlNode MyNode = Node.ChildNodes[i];
                    if (MyNode.Name == eXmlMap.CONDITIONAL_FORMATTING)
                    {
                        this.Add(new ConditionalFormatting(MyNode, ref Report));
                    }
                }
            }

            /// <summary>
            /// Renvoi la mise en forme au format le contrôle avs.
            /// </summary>
            /// <returns>Un objet mis en forme du contrôle avs.</returns>
            public DorreVan.ConditionalFormattings ToAVSConditionalFormattings()
            {
                DorreVan.ConditionalFormattings MyReturned = new DorreVan.ConditionalFormattings();

                IEnumerator<IConditionalFormatting> Enum = GetEnumerator();

                while (Enum.MoveNext())
                {
                    MyReturned.Add(Enum.Current.ToAVSConditionalFormatting());
                }

                return MyReturned;
            }

            /// <summary>
            /// Renvoi le XML de l'objet MyCollection conditionnelle.
            /// </summary>
            /// <returns>Xml de la mise en forme conditionnelle.</returns>
            public string ToXml()
            {
                // An empty list gives an empty string, so Calculation.ToXml can omit the element
                // and stay self-closing.
                if (Count == 0)
                {
                    return string.Empty;
                }

                StringBuilder MyStringBuilder = new StringBuilder();
                MyStringBuilder.Append("<" + eXmlMap.CONDITIONAL_FORMATTINGS + ">");

                IEnumerator<IConditionalFormatting> Enum = GetEnumerator();

                while (Enum.MoveNext())
                {
                    MyStringBuilder.Append(Enum.Current.ToXml());
                }

                MyStringBuilder.Append("</" + eXmlMap.CONDITIONAL_FORMATTINGS + ">");
                return MyStringBuilder.ToString();
            }


            /// <summary>
            /// Renvoi une copie tronquée de l'objet mise en forme conditionnelle. 
            /// </summary>
            /// <returns>Une copie tronquée mise en forme conditionnelle.</returns>
            public IConditionalFormattingCollection Clone()
            {
                ConditionalFormattingCollection MyReturned = new ConditionalFormattingCollection();

                foreach (IConditionalFormatting MyFormat in this)
                {
                    MyReturned.Add(MyFormat.Clone());
                }

                return MyReturned;
            }

            /// <summary>
            /// Renvoi le JSON des mises en forme conditionnelles.
            /// </summary>
            /// <returns>JSON for the conditional formattings.</returns>
            public string ToJSON()
            {
                // An empty list gives an empty string, so Calculation.ToJSON leaves out
                // conditionalFormattings.
                if (Count == 0)
                {
                    return string.Empty;
                }

                JSONBuilder json = new JSONBuilder();
                foreach (IConditionalFormatting cf in this)
                {
                    json.Append(cf.ToJSON());
                }

                return json.ToString();
            }

        }

        /// <summary>
        /// Objet de mise en forme conditionnelle.
        /// </summary>
        [Serializable]
        private class ConditionalFormatting : IConditionalFormatting
        {
            private eConditionalFormattingType m_nConditionType;
            private eConditionalFormattingExtentTo m_nExtent;

            private double m_nValueA;
            private double m_nValueB;

            /// <summary>
            /// Targets are total rows, total columns and cross-tab cells, all on by default. Both
            /// readers switch cross-tab back on when a node turns all three off.
            /// </summary>
            private bool m_isTotalRow = true;
            private bool m_isTotalColumn = true;
            private bool m_isCrossTab = true;

            private IItemFormatting m_MyFormatting = ItemFormattingFactory.GetDefault();

            public ConditionalFormatting()
            { }

            public ConditionalFormatting(XmlNode Node)
            {
                // Native reader: values come from attributes, and formatting comes from the first
                // Format child only.
                XmlAttributeCollection collNodes= Node.Attributes;

                m_nConditionType = (eConditionalFormattingType)Converter.GetXmlValue((int)m_nConditionType, collNodes[eXmlMap.CONDITIONAL_FORMATTING_IF]);
                m_nValueA= Converter.GetXmlValue(m_nValueA, collNodes[eXmlMap.CONDITIONAL_FORMATTING_VALUE1]);
                m_nValueB= Converter.GetXmlValue(m_nValueB, collNodes[eXmlMap.CONDITIONAL_FORMATTING_VALUE2]);
                m_nExtent = (eConditionalFormattingExtentTo)Converter.GetXmlValue((int)m_nExtent, collNodes[eXmlMap.CONDITIONAL_FORMATTING_EXTENT]);
                m_isCrossTab = Converter.GetXmlValue(m_isCrossTab, collNodes[eXmlMap.CONDITIONAL_FORMATTING_CROSS_TAB]);
                m_isTotalRow = Converter.GetXmlValue(m_isTotalRow, collNodes[eXmlMap.CONDITIONAL_FORMATTING_ROW]);
                m_isTotalColumn = Converter.GetXmlValue(m_isTotalColumn, collNodes[eXmlMap.CONDITIONAL_FORMATTING_COLUMN]);

                for (int i = 0; i < Node.ChildNodes.Count; i++)
                {
                    XmlNode MyNode = Node.ChildNodes[i];
                    if (MyNode.Name == "Format")
                    {
                        m_MyFormatting = ItemFormattingFactory.FromXml(MyNode);
                        break;
                    }
                }

                // Keeps at least one target after loading. For example, Cross, Row and Col all
                // false give cross-tab true while row and column stay false.
                if (!this.m_isCrossTab && !this.m_isTotalColumn && !this.m_isTotalRow)
                {
                    this.m_isCrossTab = true;
                }
            }

            public ConditionalFormatting(XmlNode Node, ref IPortfolioReport Report)
            {
                // Import reader: formatting comes from the Bold, Italic, Underline, ForeColor and
                // BackColor attributes on the node itself, not from a Format child.
                XmlAttributeCollection collNodes = Node.Attributes;

                m_nConditionType = (eConditionalFormattingType)Converter.GetXmlValue((int)m_nConditionType, collNodes[eXmlMap.CONDITIONAL_FORMATTING_IF]);
                m_nValueA = Converter.GetXmlValue(m_nValueA, collNodes[eXmlMap.CONDITIONAL_FORMATTING_VALUE1]);
                m_nValueB = Converter.GetXmlValue(m_nValueB, collNodes[eXmlMap.CONDITIONAL_FORMATTING_VALUE2]);
                m_nExtent = (eConditionalFormattingExtentTo)Converter.GetXmlValue((int)m_nExtent, collNodes[eXmlMap.CONDITIONAL_FORMATTING_EXTENT]);
                m_isCrossTab = Converter.GetXmlValue(m_isCrossTab, collNodes[eXmlMap.CONDITIONAL_FORMATTING_CROSS_TAB]);
                m_isTotalRow = Converter.GetXmlValue(m_isTotalRow, collNodes[eXmlMap.CONDITIONAL_FORMATTING_ROW]);
                m_isTotalColumn = Converter.GetXmlValue(m_isTotalColumn, collNodes[eXmlMap.CONDITIONAL_FORMATTING_COLUMN]);

                m_MyFormatting.isBold = Converter.GetXmlValue(m_MyFormatting.isBold, collNodes["Bold"]);
                m_MyFormatting.isItalic = Converter.GetXmlValue(m_MyFormatting.isItalic, collNodes["Italic"]);
                m_MyFormatting.isUnderline = Converter.GetXmlValue(m_MyFormatting.isUnderline, collNodes["Underline"]);

                if (collNodes["ForeColor"] != null)
                {
                    // Colours arrive as integers and are stored in hexadecimal form through
                    // IntToHex.
                    m_MyFormatting.HexaForeColor = MelveZo.Converter.IntToHex(MelveZo.Converter.ToInt(collNodes["ForeColor"].Value));
                }

                if (collNodes["BackColor"] != null)
                {
                    m_MyFormatting.HexaBackColor = MelveZo.Converter.IntToHex(MelveZo.Converter.ToInt(collNodes["BackColor"].Value));
                }

               

                if (!this.m_isCrossTab && !this.m_isTotalColumn && !this.m_isTotalRow)
                {
                    this.m_isCrossTab = true;
                }
            }

            public eConditionalFormattingType ConditionType
            {
                get { return m_nConditionType; }
                set { m_nConditionType = value; }
            }

            public double ValueA
            {
                get { return m_nValueA; }
                set { m_nValueA = value; }
            }

            public double ValueB
            {
                get { return m_nValueB; }
                set { m_nValueB = value; }
            }

            public eConditionalFormattingExtentTo ExtentTo
            {
                get { return m_nExtent; }
                set { m_nExtent = value; }
            }

            public IItemFormatting Formatting
            {
                get { return m_MyFormatting; }
                set { m_MyFormatting = value; }
            }

            public bool IsTotalRow
            {
                get { return m_isTotalRow; }
                set { m_isTotalRow = value; }
            }

            public bool IsTotalColumn
            {
                get { return m_isTotalColumn; }
                set { m_isTotalColumn = value; }
            }

            public bool IsCrossTab
            {
                get { return m_isCrossTab; }
                set { m_isCrossTab = value; }
            }

            public DorreVan.ConditionalFormatting ToAVSConditionalFormatting()
            {
                DorreVan.ConditionalFormatting MyReturned = new DorreVan.ConditionalFormatting();

                // Enums are narrowed to short and flags become 1 or 0 for DorreVan.
                MyReturned.nIf = (short)m_nConditionType;
                MyReturned.nExtent = (short)m_nExtent;
                MyReturned.isCrossTab = m_isCrossTab ? 1 : 0;
                MyReturned.isTotalRow = m_isTotalRow ? 1 : 0;
                MyReturned.isTotalColumn = m_isTotalColumn ? 1 : 0;
                MyReturned.dValue1 = m_nValueA;
                MyReturned.dValue2 = m_nValueB;
                MyReturned.Formatting.CopyObject(m_MyFormatting.ToAVSFormatting());

                return MyReturned;
            }

            public string ToXml()
            {
                StringBuilder MyStringBuilder = new StringBuilder();
                MyStringBuilder.Append("<" + eXmlMap.CONDITIONAL_FORMATTING);
                // Every attribute is always written, including default values.
                MyStringBuilder.Append(Converter.GetXmlAttribute(eXmlMap.CONDITIONAL_FORMATTING_IF, (int)m_nConditionType));
                MyStringBuilder.Append(Converter.GetXmlAttribute(eXmlMap.CONDITIONAL_FORMATTING_CROSS_TAB, m_isCrossTab));
                MyStringBuilder.Append(Converter.GetXmlAttribute(eXmlMap.CONDITIONAL_FORMATTING_ROW, m_isTotalRow));
                MyStringBuilder.Append(Converter.GetXmlAttribute(eXmlMap.CONDITIONAL_FORMATTING_COLUMN, m_isTotalColumn));
                MyStringBuilder.Append(Converter.GetXmlAttribute(eXmlMap.CONDITIONAL_FORMATTING_EXTENT, (int)m_nExtent));
                MyStringBuilder.Append(Converter.GetXmlAttribute(eXmlMap.CONDITIONAL_FORMATTING_VALUE1, m_nValueA));
                MyStringBuilder.Append(Converter.GetXmlAttribute(eXmlMap.CONDITIONAL_FORMATTING_VALUE2, m_nValueB));

                // A Format child is written only when the formatting is not default. Without one,
                // the native reader keeps the default formatting.
                if (!m_MyFormatting.IsDefault())
                {
                    MyStringBuilder.Append(">");
                    MyStringBuilder.Append(m_MyFormatting.ToXml());
                    MyStringBuilder.Append("</" + eXmlMap.CONDITIONAL_FORMATTING + ">");
                }
                else
                {
                    MyStringBuilder.Append("/>");
                }
                return MyStringBuilder.ToString();
            }
               
            public IConditionalFormatting Clone()
            {
                ConditionalFormatting MyReturned = new ConditionalFormatting();
                MyReturned.m_MyFormatting = m_MyFormatting.Clone();
                MyReturned.m_isCrossTab = m_isCrossTab;
                MyReturned.m_isTotalColumn = m_isTotalColumn;
                MyReturned.m_isTotalRow = m_isTotalRow;
                MyReturned.m_nConditionType = m_nConditionType;
                MyReturned.m_nExtent = m_nExtent;
                MyReturned.m_nValueA = m_nValueA;
                MyReturned.m_nValueB = m_nValueB;
                return MyReturned;
            }

            /// <summary>
            /// Renvoi le JSON de la mise en forme conditionnelle.
            /// </summary>
            /// <returns>JSON for the conditional formatting object.</returns>
            public string ToJSON()
            {
                
                JSONBuilder json = new JSONBuilder();
                json.OpenObject();
                {
                    // Enums are written as numbers, the values as a two-element array of ValueA
                    // and ValueB, and the colours as the stored hexadecimal strings.
                    json.Append("condition", (double) m_nConditionType);
                    json.Append("extend", (double) m_nExtent);

                    ArrayList values = new ArrayList();
                    values.Add(m_nValueA);
                    values.Add(m_nValueB);
                    json.Append("values", values);

                    json.Append("totalRow", m_isTotalRow);
                    json.Append("totalColumn", m_isTotalColumn);
                    json.Append("crossTab", m_isCrossTab);

                    json.Append("bold", this.Formatting.isBold);
                    json.Append("italic", this.Formatting.isItalic);
                    json.Append("underline", this.Formatting.isUnderline);
                    json.Append("foreColor", this.Formatting.HexaForeColor);
                    json.Append("backColor", this.Formatting.HexaBackColor);
                }
                json.CloseObject();
                return json.ToString();
            }
        }

        /// <summary>
        /// Objet Options de rangement.
        /// </summary>
        [Serializable]
        private class RankingOptions : IRankingOptions
        {
            /// <summary>
            /// Inactive by default; only the XML constructor or the IsActivate setter turns it on.
            /// </summary>
            private bool m_isActivate = false;
            private eRankingOrientation m_nOrientation = new eRankingOrientation();
            private bool m_isAscending = false;
            private int  m_nSignificantDigits = RANKING_ALL_DIGITS;

            public RankingOptions()
            {
            }

            public RankingOptions(XmlNode Node)
            {
                // The presence of a Ranking element means ranking is active. ToXml writes no
                // element when ranking is inactive, so reading the output back keeps the state.
                m_isActivate = true;
                XmlAttributeCollection collNodes = Node.Attributes;

                m_nOrientation = (eRankingOrientation)Converter.GetXmlValue(
                    (int)m_nOrientation, collNodes[eXmlMap.RANKING_ORIENTATION]);

                m_isAscending = Converter.GetXmlValue(
                    m_isAscending, collNodes[eXmlMap.RANKING_ASCENDING]);

                m_nSignificantDigits = Converter.GetXmlValue(
                    m_nSignificantDigits, collNodes[eXmlMap.RANKING_DIGITS]);

            }

            public bool IsActivate
            {
                get { return m_isActivate; }
                set { m_isActivate = value; }
            }

            public eRankingOrientation Orientation
            {
                get { return m_nOrientation; }
                set { m_nOrientation = value; }
            }

            public int SignificantDigit
            {
                get { return m_nSignificantDigits; }
                set { m_nSignificantDigits = value; }
            }

            public bool IsAscending
            {
                get { return m_isAscending; }
                set { m_isAscending = value; }
            }

            public string ToXml()
            {
                if (!m_isActivate) return string.Empty;

                StringBuilder MyStringBuilder = new StringBuilder();
                MyStringBuilder.Append("<" + eXmlMap.RANKING);
                MyStringBuilder.Append(Converter.GetXmlAttribute(eXmlMap.RANKING_ORIENTATION, (int)m_nOrientation));
                MyStringBuilder.Append(Converter.GetXmlAttribute(eXmlMap.RANKING_ASCENDING, m_isAscending));
                MyStringBuilder.Append(Converter.GetXmlAttribute(eXmlMap.RANKING_DIGITS, m_nSignificantDigits));
                MyStringBuilder.Append("/>");

                return MyStringBuilder.ToString();
            }

            public IRankingOptions Clone()
            {
                RankingOptions MyReturned = new RankingOptions();
                MyReturned.m_isActivate = m_isActivate;
                MyReturned.m_isAscending = m_isAscending;
                MyReturned.m_nOrientation = m_nOrientation;
                MyReturned.m_nSignificantDigits = m_nSignificantDigits;
                return MyReturned;
            }

            /// <summary>
            /// Renvoi le JSON des options de rangement.
            /// </summary>
            /// <returns>JSON for the Ranking options object.</returns>
            public string ToJSON()
            {
                // An inactive ranking gives nothing. When active, "active" is always written
                // because it differs from the inactive default, and the other fields are written
                // only when they differ from a fresh RankingOptions. For example, a descending
                // ranking with default orientation and digits -1 gives only active true.
                if (!m_isActivate) return string.Empty;

                RankingOptions defaultValues = new RankingOptions();
                
                JSONBuilder json = new JSONBuilder();
                json.OpenObject();
                {
                    json.AppendIfDifferent("active", this.m_isActivate, defaultValues.m_isActivate);
                    json.AppendIfDifferent("orientation", (int)this.m_nOrientation, (int)defaultValues.m_nOrientation);
                    json.AppendIfDifferent("digits", this.m_nSignificantDigits, defaultValues.m_nSignificantDigits);
                    json.AppendIfDifferent("ascending", this.m_isAscending, defaultValues.m_isAscending);
                }
                json.CloseObject();
                return json.ToString();
            }
        }
    }
}
