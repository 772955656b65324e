/*
 * Builds, reads, writes and converts cross-tabulation calculations. Each calculation holds three
 * sub-calculations (main, row total, column total) identified by numeric codes, plus ranking,
 * conditional formatting, number formatting, script text and a table of advanced options. A
 * calculation can be made from a code by copying a template from the standard collection, from
 * explicit codes, or from XML in two layouts: the native one, and an imported analysis one that
 * logs to a report. After reading, FixImplicit, FixAdvancedOptions and UpgradeArithmeticScript run
 * in that order: they fill total codes from the default collection, turn option text into typed
 * values with defaults, and rewrite old script placeholders. Objects are written back as XML, as
 * JSON that keeps mostly non-default values, and as DorreVan structures, and the static Is/Has
 * methods classify codes for all these paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using DorreVan;
using VelsaTix.Analysis.XTab;
using VelsaTix.Core;
using Converter = MelveZo.Converter;
using MathUsefull = MelveZo.MathUsefull;


namespace VelsaTix.Survey.UserData
{
        /// <summary>
        /// Static entry point. Every nested class is private, so callers only get ICalculation,
        /// ICalculationCollection and IConditionalFormatting instances through the Get methods at
        /// the end, plus the static code classifiers.
        /// </summary>
        public static class CalculationFactory
        {
            /// <summary>
            /// Element name that CalculationCollection.ToXml wraps around its calculations. The
            /// collection's XML constructor reads every child of the node it is given, so it
            /// expects this element's node.
            /// </summary>
            public const string XmlCalculationCollection = "Calculations";

            #region Calculation Code

            #region Flat
            /// <summary>
            /// Calculation codes for flat (single-dimension) results. GetCalculationType classifies
            /// a code only by the numeric band it falls in, so the value picked for any new code
            /// decides whether it is treated as flat or cross.
            /// </summary>
            private const int CalcFlatCount = 0;
            private const int CalcFlatPercentage = 1;
            private const int CalcFlatPercentageCumulated = 2;
            /// <summary>
            /// The confidence-interval-on-mean codes sit in the 200–299 band with the other flat
            /// statistics, so GetCalculationType classes them as flat, and IsCIOnMean sends them to
            /// the statistical confidence option set.
            /// </summary>
            private const int CalcFlatCIMinus = 208;
            private const int CalcFlatCIPlus = 209;
            private const int CalcFlatIntervalMinus = 6;
            private const int CalcFlatIntervalPlus = 7;
            private const int CalcFlatStatStdErrClosed = 207;
            private const int CalcFlatPercentile = 217;

            /// <summary>
            /// Flat script codes. HasRegularScript accepts all eight, HasBaseScript only count,
            /// frequency and base, and IsScriptStandardError picks out the standard error one. The
            /// 450–499 band is flat.
            /// </summary>
            private const int CalcFlatScriptSum = 450;
            private const int CalcFlatScriptPercentage = 451;
            private const int CalcFlatScriptMean = 452;
            private const int CalcFlatScriptDeviation = 453;
            private const int CalcFlatScriptStandardError = 454;
            private const int CalcFlatScriptCount = 455;
            private const int CalcFlatScriptFrequency = 456;
            private const int CalcFlatScriptBase = 457;

            /// <summary>
            /// Flat arithmetic-script codes in the 711–719 and 731–739 flat bands.
            /// UpgradeArithmeticScript acts only on these and their cross counterparts.
            /// </summary>
            private const int CalcFlatArithScriptNumber = 711;
            private const int CalcFlatArithScriptString = 712;
            private const int CalcFlatArithStatScriptNumber = 731;
            private const int CalcFlatArithStatScriptString = 732;

            /// <summary>
            /// Falls in the 900–999 flat band. The standard collection also places a response-mode
            /// entry at 900 in the same band.
            /// </summary>
            private const int CalcFlatAvgNumResponses = 901;
            #endregion
            #region Cross
            /// <summary>
            /// Cross codes use the 100–199 and 300–449 bands. Counts and the three percentages are
            /// also tested by IsCount and IsPercentage to choose the default number formatting.
            /// </summary>
            private const int CalcCrossCount = 100;
            private const int CalcCrossPercentageAccross = 101;
            private const int CalcCrossPercentageDown = 102;
            private const int CalcCrossPercentageOverall = 103;
            private const int CalcCrossCIMinus = 308;
            private const int CalcCrossCIPlus = 309;
            private const int CalcCrossStatStdErrNum = 307;

            /// <summary>
            /// Statistical significance codes in the 300 band. IsSignificance includes
            /// CalcCrossStatSig, while IsColumnSignificance includes CalcCrossStatColSig, so the
            /// two get different advanced option sets.
            /// </summary>
            private const int CalcCrossStatSig = 312;
            private const int CalcCrossStatColSig = 313;

            private const int CalcCrossPercentile = 317;
            

            /// <summary>
            /// Significance family. CalcCrossSig and CalcCrossTestValue take the plain significance
            /// defaults, CalcCrossColSig and CalcCrossRowSig take the column/row set, and
            /// CalcCrossColOnColSig takes its own set. All of them disable number formatting.
            /// </summary>
            private const int CalcCrossSig = 104;
            private const int CalcCrossTestValue = 106;
            private const int CalcCrossColSig = 108;
            private const int CalcCrossRowSig = 110;
            private const int CalcCrossColOnColSig = 114;
            

            /// <summary>
            /// Cross script codes in the 400–449 cross band. They mirror the flat script codes
            /// except for the two directional percentages.
            /// </summary>
            private const int CalcCrossScriptSum = 400;
            private const int CalcCrossScriptHorizontalPercentage = 401;
            private const int CalcCrossScriptVerticalPercentage = 402;
            private const int CalcCrossScriptMean = 403;
            private const int CalcCrossScriptDeviation = 404;
            private const int CalcCrossScriptStandardError = 405;
            private const int CalcCrossScriptCount = 406;
            private const int CalcCrossScriptFrequency = 407;

            /// <summary>
            /// Cross arithmetic-script codes. GetCalculationType treats 701–709 and 721–729 as
            /// cross, while 710, 720 and 730 belong to no band and fall back to flat.
            /// </summary>
            private const int CalcCrossArithScriptNumber = 701;
            private const int CalcCrossArithScriptString = 702;
            private const int CalcCrossArithStatScriptNumber = 721;
            private const int CalcCrossArithStatScriptString = 722;

            /// <summary>
            /// Khi2 and paired preference lie in the 500–709 cross band and each gets its own
            /// option defaults in FixAdvancedOptions. The cross average number of responses lies in
            /// the 800–899 cross band.
            /// </summary>
            private const int CalcCrossKhi2 = 500;
            private const int CalcCrossAvgNumResponses = 801;
            private const int CalcCrossPairedPreference = 501;
            #endregion
            #endregion

            #region Ranking Options

            /// <summary>
            /// Value of RankingOptions.SignificantDigit for a ranking that uses every digit. It is
            /// the default of the parameterless RankingOptions constructor.
            /// </summary>
            public const int RankingAllDigits = -1;
    
            #endregion

            #region Advanced Options
            /// <summary>
            /// Keys of the Calculation.AdvancedOptions table. They are written as attribute names
            /// of the Option element, and in JSON with the first letter lower-cased.
            /// FixAdvancedOptions decides per code family which of them exist and what type their
            /// values have.
            /// </summary>
            public const string OptPercentage = "Percentage";
            public const string OptDependent = "Dependent";
            public const string OptIndependent = "Independent";
            public const string OptThreshold = "Threshold";
            public const string OptStdDevKnown = "StdDevKnown";
            public const string OptVsTotal = "vsTotal";
            public const string OptVsEdgeTotal = "vsEdgeTotal";
            public const string OptMinus = "Minus";
            public const string OptWhereShown = "WhereShown";
            public const string OptUnweighted = "Unweighted";
            public const string OptType = "Type";
            public const string OptOn = "On";
            public const string OptBase = "Base";
            public const string OptShowLow = "ShowLow";
            public const string OptShowNormal = "ShowNormal";
            public const string OptShowHigh = "ShowHigh";
            public const string OptStudent = "Student";
            public const string OptStudentDegrees = "StudentDegrees";
            public const string OptAgainst = "Against";
            public const string OptDisplay = "Display";
            public const string OptLow = "Low";
            public const string OptNormal = "Normal";
            public const string OptHigh = "High";
            public const string OptColsTested = "ColsTested";
            public const string OptMessage = "Message";
            public const string OptResponseSelection = "ResponseSelection";
            public const string OptBaseSelection = "BaseSelection";
            public const string OptEstimator = "Estimator";
            public const string OptUse1 = "Use1";

            /// <summary>
            /// Options filled in only for the column-on-column significance code by
            /// FixAdvancedOptionsColOnColSig.
            /// </summary>
            public const string OptColumnSelection = "ColumnSelection";
            public const string OptTestType = "TestType";
            public const string OptColumn = "Column";
            public const string OptUnweightedBase = "UnweightedBase";
            public const string OptDisplayType = "DisplayType";

            /// <summary>
            /// Row pair used by the paired preference test, defaulting to 1 and 2 in
            /// FixAdvancedOptionsPairedPreference.
            /// </summary>
            public const string OptRow1 = "Row1";
            public const string OptRow2 = "Row2";


            #endregion

            #region Unique Identifier

            /// <summary>
            /// Counter shared by every Calculation that is not given an explicit identifier. Its
            /// values start above the codes that standard and default collection entries use as
            /// their own identifiers, so generated and standard identifiers do not meet.
            /// </summary>
            private static int _lastIdentifier = 1000;

            /// <summary>
            /// Advances the shared counter and returns it. From the initial 1000 the first call
            /// returns 1001. When an increment passes 36000 the counter resets and that call
            /// returns 1000, so values stay within 1000 to 36000 and start repeating after the
            /// wrap.
            /// </summary>
            private static int GetUniqueIdentifier()
            {
                _lastIdentifier++;
                if (_lastIdentifier > 36000) _lastIdentifier = 1000;
                return _lastIdentifier;
            }

            #endregion

            #region Xml Map

            /// <summary>
            /// Element and attribute names of the native XML layout. CalculationCode and
            /// SubCalculationCode share the text CalcCode: one sits on the Calculation element for
            /// the main code, the other on each SubCalc element.
            /// </summary>
            private static class eXmlMap
            {
                public const string Calculation = "Calculation";
                public const string CalculationName = "Caption";
                public const string CalculationImplicit = "Implicit";
                public const string CalculationRunTotalsInSubLevel = "runTotalsInSubLevel";
                public const string CalculationIsRow = "IsRow";
                public const string CalculationIsColumn = "IsColumn";
                public const string CalculationIsCrossTab = "IsCrossTab";
                public const string CalculationIsHidden = "Hidden";
                public const string CalculationCode = "CalcCode";
                public const string CalculationSelected = "Selected";
                /// <summary>
                /// Same text as OptDisplay, which the Calculation reader and writer use for this
                /// attribute instead of this constant.
                /// </summary>
                public const string CalculationDisplay = "Display";
                public const string SubCalculation = "SubCalc";
                public const string SubCalculationId = "Id";
                public const string SubCalculationCode = "CalcCode";
                public const string ConditionalFormattings = "ConditionalFormattings";
                public const string ConditionalFormatting = "Conditional";
                public const string ConditionalFormattingIf = "If";
                public const string ConditionalFormattingValue1 = "Value1";
                public const string ConditionalFormattingValue2 = "Value2";
                public const string ConditionalFormattingExtent = "Extent";
                public const string ConditionalFormattingRow = "Row";
                public const string ConditionalFormattingColumn = "Col";
                public const string ConditionalFormattingCrossTab = "Cross";
                public const string Ranking = "Ranking";
                /// <summary>
                /// Same text as OptType. RankingOptions reads and writes the orientation through
                /// OptType, so the two must stay equal.
                /// </summary>
                public const string RankingOrientation = "Type";
                public const string RankingAscending = "Ascending";
                public const string RankingDigits = "Digits";
                /// <summary>
                /// Element whose attributes become AdvancedOptions entries, one attribute per key.
                /// </summary>
                public const string AdvancedOptions = "Option";
                public const string Script = "Script";
                public const string BaseScript = "BaseScript";
                public const string NumberFormatting = "CellFormat";
            }

            #endregion

            #region Conditional Format

            /// <summary>
            /// One conditional formatting rule: a comparison type with two bounds, the extent it
            /// applies to, the cell areas it covers (intersections, total rows, total columns) and
            /// the formatting to apply when it matches.
            /// </summary>
            [Serializable]
            private class ConditionalFormatting : IConditionalFormatting
            {
                /// <summary>
                /// New rules cover all three areas and use Between with both bounds at 0 and the
                /// default formatting.
                /// </summary>
                public ConditionalFormatting()
                {
                    IsCrossTab = true;
                    IsTotalColumn = true;
                    IsTotalRow = true;
                    Formatting = ItemFormattingFactory.GetDefault();
                    ExtentTo = eConditionalFormattingExtentTo.ThisCalculation;
                    ValueB = 0d;
                    ValueA = 0d;
                    ConditionType = eConditionalFormattingType.Between;                    
                }

                /// <summary>
                /// Reader for the native Conditional element. It does not chain to the
                /// parameterless constructor, so a property whose attribute is absent keeps its
                /// type default (enum zero, 0.0, false), not the values set there.
                /// </summary>
                public ConditionalFormatting(XmlNode node)
                {
                    Formatting = ItemFormattingFactory.GetDefault();
                    XmlAttributeCollection attributes = node.Attributes;
                    

                    // Each read passes the property's current value to Converter.GetXmlValue
                    // together with the attribute, the same pattern used throughout this file.
                    ConditionType = (eConditionalFormattingType)Converter.GetXmlValue((int)ConditionType, attributes[eXmlMap.ConditionalFormattingIf]);
                    ValueA = Converter.GetXmlValue(ValueA, attributes[eXmlMap.ConditionalFormattingValue1]);
                    ValueB = Converter.GetXmlValue(ValueB, attributes[eXmlMap.ConditionalFormattingValue2]);
                    ExtentTo = (eConditionalFormattingExtentTo)Converter.GetXmlValue((int)ExtentTo, attributes[eXmlMap.ConditionalFormattingExtent]);
                    IsCrossTab = Converter.GetXmlValue(IsCrossTab, attributes[eXmlMap.ConditionalFormattingCrossTab]);
                    IsTotalRow = Converter.GetXmlValue(IsTotalRow, attributes[eXmlMap.ConditionalFormattingRow]);
                    IsTotalColumn = Converter.GetXmlValue(IsTotalColumn, attributes[eXmlMap.ConditionalFormattingColumn]);

                    // Only the first child named Format replaces the default formatting; the break
                    // stops the scan there.
                    for (int i = 0; i < node.ChildNodes.Count; i++)
                    {
                        XmlNode child = node.ChildNodes[i];
                        if (child.Name != "Format")
                        {
                            continue;
                        }
                        Formatting = ItemFormattingFactory.FromXml(child);
                        break;
                    }

                    // A rule must cover at least one area. When all three flags end up false,
                    // whether set so or left out, it covers intersections only: a bare Conditional
                    // element with just an If attribute ends with IsCrossTab true and both total
                    // flags false.
                    if (!IsCrossTab && !IsTotalColumn && !IsTotalRow)
                    {
                        IsCrossTab = true;
                    }
                }

                /// <summary>
                /// Reader for the imported analysis layout. It reads the same rule attributes, but
                /// the formatting comes from Bold, Italic, Underline, ForeColor and BackColor
                /// attributes on the node itself instead of a Format child.
                /// </summary>
                public ConditionalFormatting(XmlNode node, ref IPortfolioReport report)
                {
                    Formatting = ItemFormattingFactory.GetDefault();
                    XmlAttributeCollection attributes = node.Attributes;


                    ConditionType = (eConditionalFormattingType)Converter.GetXmlValue((int)ConditionType, attributes[eXmlMap.ConditionalFormattingIf]);
                    ValueA = Converter.GetXmlValue(ValueA, attributes[eXmlMap.ConditionalFormattingValue1]);
                    ValueB = Converter.GetXmlValue(ValueB, attributes[eXmlMap.ConditionalFormattingValue2]);
                    ExtentTo = (eConditionalFormattingExtentTo)Converter.GetXmlValue((int)ExtentTo, attributes[eXmlMap.ConditionalFormattingExtent]);
                    IsCrossTab = Converter.GetXmlValue(IsCrossTab, attributes[eXmlMap.ConditionalFormattingCrossTab]);
                    IsTotalRow = Converter.GetXmlValue(IsTotalRow, attributes[eXmlMap.ConditionalFormattingRow]);
                    IsTotalColumn = Converter.GetXmlValue(IsTotalColumn, attributes[eXmlMap.ConditionalFormattingColumn]);

                    if (attributes != null)
                    {
                        Formatting.IsBold = Converter.GetXmlValue(Formatting.IsBold, attributes["Bold"]);
                        Formatting.IsItalic = Converter.GetXmlValue(Formatting.IsItalic, attributes["Italic"]);
                        Formatting.IsUnderline = Converter.GetXmlValue(Formatting.IsUnderline, attributes["Underline"]);
                        if (attributes["ForeColor"] != null)
                        {
                            // Colors arrive as integer text and are stored through
                            // Converter.IntToHex in the hex form that HexaForeColor and
                            // HexaBackColor hold.
                            Formatting.HexaForeColor = Converter.IntToHex(Converter.ToInt(attributes["ForeColor"].Value));
                        }
                        if (attributes["BackColor"] != null)
                        {
                            Formatting.HexaBackColor = Converter.IntToHex(Converter.ToInt(attributes["BackColor"].Value));
                        }
                    }

                    // Same fallback as the native reader: a rule with no area applies to
                    // intersections.
                    if (!IsCrossTab && !IsTotalColumn && !IsTotalRow)
                    {
                        IsCrossTab = true;
                    }

                    // Adds an empty entry to the import report, which the analysis import passes
                    // by ref through every reader.
                    report.Append("");
                }

                public eConditionalFormattingType ConditionType { get; set; }
                public double ValueA { get; set; }
                public double ValueB { get; set; }
                public eConditionalFormattingExtentTo ExtentTo { get; set; }
                public IItemFormatting Formatting { get; set; }
                public bool IsTotalRow { get; set; }
                public bool IsTotalColumn { get; set; }
                public bool IsCrossTab { get; set; }

                /// <summary>
                /// Copies the rule into a DorreVan.ConditionalFormatting, narrowing the enums to
                /// short and the flags to 1 or 0. The formatting goes into the object's existing
                /// Formatting member through CopyObject rather than by assigning a new one.
                /// </summary>
                public DorreVan.ConditionalFormatting ToAVSConditionalFormatting()
                {
                    DorreVan.ConditionalFormatting calc = new DorreVan.ConditionalFormatting();
                    calc.nIf = (short)ConditionType;
                    calc.nExtent = (short)ExtentTo;
                    calc.isCrossTab = IsCrossTab ? 1 : 0;
                    calc.isTotalRow = IsTotalRow ? 1 : 0;
                    calc.isTotalColumn = IsTotalColumn ? 1 : 0;
                    calc.dValue1 = ValueA;
                    calc.dValue2 = ValueB;
                    DorreVan.ConditionalFormatting item = calc;
                    item.Formatting.CopyObject(Formatting.ToAVSFormatting());
                    return item;
                }

                /// <summary>
                /// Always writes all seven attributes. A Format child is written only when the
                /// formatting differs from the default; otherwise the element self-closes, and the
                /// native reader then keeps the default formatting, so both forms read back alike.
                /// </summary>
                public string ToXml()
                {
                    StringBuilder node = new StringBuilder();
                    node.Append("<" + eXmlMap.ConditionalFormatting);
                    node.Append(Converter.GetXmlAttribute(eXmlMap.ConditionalFormattingIf, (int)ConditionType));
                    node.Append(Converter.GetXmlAttribute(eXmlMap.ConditionalFormattingCrossTab, IsCrossTab));
                    node.Append(Converter.GetXmlAttribute(eXmlMap.ConditionalFormattingRow, IsTotalRow));
                    node.Append(Converter.GetXmlAttribute(eXmlMap.ConditionalFormattingColumn, IsTotalColumn));
                    node.Append(Converter.GetXmlAttribute(eXmlMap.ConditionalFormattingExtent, (int)ExtentTo));
                    node.Append(Converter.GetXmlAttribute(eXmlMap.ConditionalFormattingValue1, ValueA));
                    node.Append(Converter.GetXmlAttribute(eXmlMap.ConditionalFormattingValue2, ValueB));

                    if (!Formatting.IsDefault())
                    {
                        node.Append(">");
                        node.Append(Formatting.ToXml());
                        node.Append("</" + eXmlMap.ConditionalFormatting + ">");
                    }
                    else
                    {
                        node.Append("/>");
                    }
                    return node.ToString();
                }

                /// <summary>
                /// Deep copy: the formatting is cloned and the remaining members are enums, numbers
                /// and flags.
                /// </summary>
                public IConditionalFormatting Clone()
                {
                    ConditionalFormatting cf = new ConditionalFormatting();
                    cf.Formatting = Formatting.Clone();
                    cf.IsCrossTab = IsCrossTab;
                    cf.IsTotalColumn = IsTotalColumn;
                    cf.IsTotalRow = IsTotalRow;
                    cf.ConditionType = ConditionType;
                    cf.ExtentTo = ExtentTo;
                    cf.ValueA = ValueA;
                    cf.ValueB = ValueB;
                    return cf;
                }

                /// <summary>
                /// JSON object whose two bounds form one values array (ValueA 10 and ValueB 20 give
                /// values [10, 20]). ExtentTo goes out under the key extend, and the formatting is
                /// flattened into bold, italic, underline and the two color fields.
                /// </summary>
                public string ToJSON()
                {
                    JSONBuilder sb = new JSONBuilder();
                    sb.OpenObject();

                    sb.Append("condition", (double)ConditionType);
                    sb.Append("extend", (double)ExtentTo);
                    ArrayList arr = new ArrayList { ValueA, ValueB };
                    sb.Append("values", arr);
                    sb.Append("totalRow", IsTotalRow);
                    sb.Append("totalColumn", IsTotalColumn);
                    sb.Append("crossTab", IsCrossTab);
                    sb.Append("bold", Formatting.IsBold);
                    sb.Append("italic", Formatting.IsItalic);
                    sb.Append("underline", Formatting.IsUnderline);
                    sb.Append("foreColor", Formatting.HexaForeColor);
                    sb.Append("backColor", Formatting.HexaBackColor);

                    sb.CloseObject();
                    return sb.ToString();
                }
            }

            /// <summary>
            /// Ordered list of rules. Both XML readers keep only children named Conditional and
            /// skip any other node.
            /// </summary>
            [Serializable]
            private sealed class ConditionalFormattingCollection : BasicListBase<IConditionalFormatting>, IConditionalFormattingCollection
            {
                public ConditionalFormattingCollection()
                {

                }

                public ConditionalFormattingCollection(XmlNode node)
                {
                    for (int i = 0; i < node.ChildNodes.Count; i++)
                    {
                        XmlNode child = node.ChildNodes[i];
                        if (child.Name == eXmlMap.ConditionalFormatting)
                        {
                            Add(new ConditionalFormatting(child));
                        }
                    }
                }

                public ConditionalFormattingCollection(XmlNode node, ref IPortfolioReport report)
                {
                    for (int i = 0; i < node.ChildNodes.Count; i++)
                    {
                        XmlNode child = node.ChildNodes[i];
                        if (child.Name == eXmlMap.ConditionalFormatting)
                        {
                            Add(new ConditionalFormatting(child, ref report));
                        }
                    }
                }

                /// <summary>
                /// Converts the rules in list order into a DorreVan collection.
                /// </summary>
                public DorreVan.ConditionalFormattings ToAVSConditionalFormattings()
                {
                    DorreVan.ConditionalFormattings formattings = new DorreVan.ConditionalFormattings();
                    IEnumerator<IConditionalFormatting> enumerator = GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        formattings.Add(enumerator.Current.ToAVSConditionalFormatting());
                    }
                    return formattings;
                }

                /// <summary>
                /// An empty list gives an empty string, so Calculation.ToXml can leave the element
                /// out and self-close the Calculation when nothing else is set.
                /// </summary>
                public string ToXml()
                {
                    if (Count == 0)
                    {
                        return string.Empty;
                    }
                    var sb = new StringBuilder();
                    sb.Append("<" + eXmlMap.ConditionalFormattings + ">");
                    IEnumerator<IConditionalFormatting> enumerator = GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        sb.Append(enumerator.Current.ToXml());
                    }         
                    sb.Append("</" + eXmlMap.ConditionalFormattings + ">");
                    return sb.ToString();
                }

                /// <summary>
                /// Clones each rule, so changing the copy does not touch this list.
                /// </summary>
                public IConditionalFormattingCollection Clone()
                {
                    ConditionalFormattingCollection newone = new ConditionalFormattingCollection();
                    foreach (IConditionalFormatting cf in this)
                    {
                        newone.Add(cf.Clone());
                    }
                    return newone;
                }

                /// <summary>
                /// Appends each rule's JSON in list order. An empty list gives an empty string,
                /// which Calculation.ToJSON uses to skip the conditionalFormattings key.
                /// </summary>
                public string ToJSON()
                {
                    if (Count == 0)
                    {
                        return string.Empty; 
                    }

                    JSONBuilder sb = new JSONBuilder();
                    foreach (IConditionalFormatting cf in this)
                    {
                        sb.Append(cf.ToJSON());
                    }

                    return sb.ToString();
                }
            }

            /// <summary>
            /// Ranking settings. IsActivate says whether ranking applies at all, and an inactive
            /// instance writes nothing to XML or JSON.
            /// </summary>
            [Serializable]
            private class RankingOptions : IRankingOptions
            {
                /// <summary>
                /// Defaults: inactive, descending, vertical, all digits significant.
                /// </summary>
                public RankingOptions()
                {
                    IsAscending = false;
                    SignificantDigit = RankingAllDigits;
                    Orientation = eRankingOrientation.Vertical;
                    IsActivate = false;
                }

                /// <summary>
                /// The mere presence of a Ranking element activates ranking; no attribute holds the
                /// flag. As the parameterless constructor is not chained, a missing Digits
                /// attribute leaves SignificantDigit at 0 rather than RankingAllDigits, and a
                /// missing Type leaves Orientation at the enum's zero value.
                /// </summary>
                public RankingOptions(XmlNode node)
                {
                    IsActivate = true;
                    XmlAttributeCollection attributes = node.Attributes;
                    // Reads the orientation through OptType, whose text equals
                    // eXmlMap.RankingOrientation. The literal Ascending and Digits names below
                    // likewise match the eXmlMap constants that ToXml writes.
                    Orientation = (eRankingOrientation)Converter.GetXmlValue((int)Orientation, attributes[OptType]);
                    IsAscending = Converter.GetXmlValue(IsAscending, attributes["Ascending"]);
                    SignificantDigit = Converter.GetXmlValue(SignificantDigit, attributes["Digits"]);
                }



                public bool IsActivate { get; set; }
                public eRankingOrientation Orientation { get; set; }
                public int SignificantDigit { get; set; }
                public bool IsAscending { get; set; }

                /// <summary>
                /// Writes nothing while inactive. Otherwise it writes a self-closing Ranking
                /// element, and reading that element back activates ranking again.
                /// </summary>
                public string ToXml()
                {
                    if (!IsActivate) return string.Empty;
                    StringBuilder node = new StringBuilder();
                    node.Append("<" + eXmlMap.Ranking);
                    node.Append(Converter.GetXmlAttribute(OptType, (int)Orientation));
                    node.Append(Converter.GetXmlAttribute(eXmlMap.RankingAscending, IsAscending));
                    node.Append(Converter.GetXmlAttribute(eXmlMap.RankingDigits, SignificantDigit));
                    node.Append("/>");
                    return node.ToString();
                }

                public IRankingOptions Clone()
                {
                    RankingOptions ro = new RankingOptions();
                    ro.IsActivate = IsActivate;
                    ro.IsAscending = IsAscending;
                    ro.Orientation = Orientation;
                    ro.SignificantDigit = SignificantDigit;
                    return ro;
                }

                /// <summary>
                /// Emits only values that differ from a fresh default instance. An active instance
                /// always differs in its flag, so active true is always present: an instance that
                /// is merely switched on gives an object holding only active true.
                /// </summary>
                public string ToJSON()
                {
                    if (!IsActivate)
                    {
                        return string.Empty;
                    }

                    // A new default instance is the reference for each comparison, so changing the
                    // parameterless constructor changes which keys appear.
                    RankingOptions defaultOptions = new RankingOptions();
                    JSONBuilder sb = new JSONBuilder();
                    sb.OpenObject();
                    
                    sb.AppendIfDifferent("active", IsActivate, defaultOptions.IsActivate);
                    sb.AppendIfDifferent("orientation", (int)Orientation, (int)defaultOptions.Orientation);
                    sb.AppendIfDifferent("digits", SignificantDigit, defaultOptions.SignificantDigit);
                    sb.AppendIfDifferent("ascending", IsAscending, defaultOptions.IsAscending);
                    sb.CloseObject();
                    return sb.ToString();
                }
            }

            /// <summary>
            /// One calculation: exactly three sub-calculations addressed by eSubCalculationIndex,
            /// display and total flags, script text, ranking, conditional formatting, number
            /// formatting and advanced options.
            /// </summary>
            [Serializable]
            private class Calculation : ICalculation
            {
                /// <summary>
                /// Either drawn from GetUniqueIdentifier or given by the explicit constructor. It
                /// is exposed as text through UniqueIdentifier.
                /// </summary>
                private int _id = 0;
                private string _name = string.Empty;
                /// <summary>
                /// Holds three SubCalculation entries in the order Main, Row, Column, as built by
                /// InitSubCalculations. The indexer reads slot (int)index, and several methods cast
                /// slots 0 to 2 to SubCalculation, so both the count and the order must hold.
                /// </summary>
                private ArrayList _subCalculations = new ArrayList();
                /// <summary>
                /// Context used for translation, for creating sub-calculation properties and for
                /// building the standard and default collections.
                /// </summary>
                private readonly IContext _context;
                /// <summary>
                /// Never null after construction. Every constructor sets a default instance, and
                /// the readers only replace it when a Ranking element is found.
                /// </summary>
                private IRankingOptions _rankingOptions;


                /// <summary>
                /// Blank calculation with all three codes at 0 and no name. FixAdvancedOptions is
                /// not called, so no option defaults are present. Clone starts from this
                /// constructor.
                /// </summary>
                public Calculation(IContext context)
                {
                    ConditionalFormattings = new ConditionalFormattingCollection();
                    AdvancedOptions = new Hashtable();
                    _rankingOptions = new RankingOptions();
                    NumberFormatting = new NumberFormatting();
                    Script = string.Empty;
                    BaseScript = string.Empty;
                    Display = eCalculationDisplayType.Table;
                    IsHidden = false;
                    IsSelected = false;
                    IsTotalImplicit = true;
                    IsRunTotalsInSubLevel = true;
                    IsColumn = true;
                    IsRow = true;
                    IsCrossTab = true;

                    _context = context;
                    _id = GetUniqueIdentifier();
                    InitSubCalculations();
                }

                /// <summary>
                /// Builds a calculation from a standard code. It copies the name and the three
                /// sub-calculation codes of the matching template in the default-type standard
                /// collection, so code 102 gives main 102, row 9 and column 1. The code must match
                /// an entry there for the template lookup to succeed, and the whole standard
                /// collection is built on every call.
                /// </summary>
                public Calculation(IContext context, int code, IXTabSettings xTabSettings = null)
                {
                    ConditionalFormattings = new ConditionalFormattingCollection();
                    AdvancedOptions = new Hashtable();
                    _rankingOptions = new RankingOptions();
                    NumberFormatting = new NumberFormatting();
                    Script = string.Empty;
                    BaseScript = string.Empty;
                    Display = eCalculationDisplayType.Table;
                    IsHidden = false;
                    IsSelected = false;
                    IsTotalImplicit = true;
                    IsRunTotalsInSubLevel = true;
                    IsColumn = true;
                    IsRow = true;
                    IsCrossTab = true;

                    _context = context;
                    _id = GetUniqueIdentifier();
                    ICalculationCollection stdCalcs = GetStandardCollection(_context, eCalculationCollectionType.Default);
                    // Standard entries use their own code as identifier, so the code's invariant
                    // text finds its template.
                    ICalculation template = stdCalcs.GetFromUniqueIdentifier(code.ToString(CultureInfo.InvariantCulture));
                    _name = template.Name;
                    InitSubCalculations();
                    ((SubCalculation)_subCalculations[0]).CalculationCode = template[eSubCalculationIndex.Main].CalculationCode;
                    ((SubCalculation)_subCalculations[1]).CalculationCode = template[eSubCalculationIndex.Row].CalculationCode;
                    ((SubCalculation)_subCalculations[2]).CalculationCode = template[eSubCalculationIndex.Column].CalculationCode;
                    // The number formatting and the option defaults both depend on the main code
                    // just copied, so they must come after it.
                    SetDefaultNumberFormatting(xTabSettings);
                    FixAdvancedOptions();
                }

                /// <summary>
                /// Explicit constructor used to fill the standard and default collections. Those
                /// entries pass their main code as identifier, which is what lets
                /// GetFromUniqueIdentifier(code) find them.
                /// </summary>
                public Calculation(IContext context, int uniqueIdentifier, string name, int mainCode, int rowCode, int columnCode)
                {
                    ConditionalFormattings = new ConditionalFormattingCollection();
                    AdvancedOptions = new Hashtable();
                    _rankingOptions = new RankingOptions();
                    NumberFormatting = new NumberFormatting();
                    Script = string.Empty;
                    BaseScript = string.Empty;
                    Display = eCalculationDisplayType.Table;
                    IsHidden = false;
                    IsSelected = false;
                    IsTotalImplicit = true;
                    IsRunTotalsInSubLevel = true;
                    IsColumn = true;
                    IsRow = true;
                    IsCrossTab = true;

                    _context = context;
                    // Taken as given, with no call to GetUniqueIdentifier, so the shared counter
                    // does not advance here.
                    _id = uniqueIdentifier;
                    _name = name;
                    InitSubCalculations();
                    this[eSubCalculationIndex.Main].CalculationCode = mainCode;
                    this[eSubCalculationIndex.Row].CalculationCode = rowCode;
                    this[eSubCalculationIndex.Column].CalculationCode = columnCode;
                    // Without settings, counts keep a fresh NumberFormatting, percentages get a
                    // sign and one digit, and other codes get one digit.
                    SetDefaultNumberFormatting();
                    FixAdvancedOptions();
                }

                /// <summary>
                /// Reads the native XML layout used by CalculationCollection. All members first get
                /// the same defaults as the other constructors, so attributes that are absent keep
                /// them.
                /// </summary>
                public Calculation(IContext context, XmlNode node, IMergeOptions mergeOptions, IXTabDefinitionContext definitionContext)
                {
                    ConditionalFormattings = new ConditionalFormattingCollection();
                    AdvancedOptions = new Hashtable();
                    _rankingOptions = new RankingOptions();
                    NumberFormatting = new NumberFormatting();
                    Script = string.Empty;
                    BaseScript = string.Empty;
                    Display = eCalculationDisplayType.Table;
                    IsHidden = false;
                    IsSelected = false;
                    IsTotalImplicit = true;
                    IsRunTotalsInSubLevel = true;
                    IsColumn = true;
                    IsRow = true;
                    IsCrossTab = true;

                    _context = context;
                    InitSubCalculations();
                    FromXml(node, mergeOptions, definitionContext);
                }

                /// <summary>
                /// Reads the imported analysis layout and logs to the report. It is reached through
                /// GetCalculationFromXmlAnalyse.
                /// </summary>
                public Calculation(IContext context, XmlNode node, IMergeOptions mergeOptions, ref IXTabDefinitionContext definitionContext, ref IPortfolioReport report)
                {
                    ConditionalFormattings = new ConditionalFormattingCollection();
                    AdvancedOptions = new Hashtable();
                    _rankingOptions = new RankingOptions();
                    NumberFormatting = new NumberFormatting();
                    Script = string.Empty;
                    BaseScript = string.Empty;
                    Display = eCalculationDisplayType.Table;
                    IsHidden = false;
                    IsSelected = false;
                    IsTotalImplicit = true;
                    IsRunTotalsInSubLevel = true;
                    IsColumn = true;
                    IsRow = true;
                    IsCrossTab = true;

                    _context = context;
                    InitSubCalculations();
                    FromXml(node, mergeOptions, ref definitionContext, ref report);
                }

                /// <summary>
                /// Resets the list to three code-0 sub-calculations in Main, Row, Column order. The
                /// constructors rely on this before they assign codes or replace slots.
                /// </summary>
                private void InitSubCalculations()
                {
                    _subCalculations.Clear();
                    _subCalculations.Add(new SubCalculation(_context, eSubCalculationIndex.Main, 0));
                    _subCalculations.Add(new SubCalculation(_context, eSubCalculationIndex.Row, 0));
                    _subCalculations.Add(new SubCalculation(_context, eSubCalculationIndex.Column, 0));
                }

                /// <summary>
                /// The identifier is always newly generated, so two reads of the same XML give
                /// different UniqueIdentifier values. Absent attributes keep the constructor
                /// defaults, except runTotalsInSubLevel, which is handled separately below.
                /// </summary>
                private void FromXml(XmlNode node, IMergeOptions mergeOptions, IXTabDefinitionContext definitionContext)
                {
                    XmlNode cellFormat = null;
                    XmlAttributeCollection ca = node.Attributes;
                    _id = GetUniqueIdentifier();
                    _name = Converter.GetXmlValue(_name, ca[eXmlMap.CalculationName]);
                    // A missing Selected attribute means selected, whatever the constructor set.
                    IsSelected = Converter.GetXmlValue(true, ca["Selected"]);
                    IsCrossTab = Converter.GetXmlValue(IsCrossTab, ca[eXmlMap.CalculationIsCrossTab]);
                    IsRow = Converter.GetXmlValue(IsRow, ca[eXmlMap.CalculationIsRow]);
                    IsColumn = Converter.GetXmlValue(IsColumn, ca[eXmlMap.CalculationIsColumn]);
                    IsTotalImplicit = Converter.GetXmlValue(IsTotalImplicit, ca[eXmlMap.CalculationImplicit]);

                    // A missing runTotalsInSubLevel means false here, although new calculations
                    // default to true. This is why ToXml always writes that attribute.
                    if (ca[eXmlMap.CalculationRunTotalsInSubLevel] == null)
                    {
                        IsRunTotalsInSubLevel = false;
                    }
                    else
                    {
                        IsRunTotalsInSubLevel = Converter.GetXmlValue(IsRunTotalsInSubLevel, ca[eXmlMap.CalculationRunTotalsInSubLevel]);
                    }

                    IsHidden = Converter.GetXmlValue(IsHidden, ca[eXmlMap.CalculationIsHidden]);
                    Display = (eCalculationDisplayType)Converter.GetXmlValue((int)Display, ca[OptDisplay]);
                    // Main code from the CalcCode attribute. A SubCalc child with Id 0 read in the
                    // loop below replaces the whole main sub-calculation, including this code.
                    this[eSubCalculationIndex.Main].CalculationCode = Converter.GetXmlValue(this[eSubCalculationIndex.Main].CalculationCode, ca[eXmlMap.CalculationCode]);

                    // Children are matched by name in document order. Names are distinct, so each
                    // child takes at most one branch, and a later child of the same name
                    // overwrites an earlier one.
                    for (int i = 0; i < node.ChildNodes.Count; i++)
                    {
                        XmlNode child = node.ChildNodes[i];
                        if (child.Name == eXmlMap.SubCalculation)
                        {
                            // The Id chooses which slot to replace and must be 0, 1 or 2, as the
                            // ArrayList indexer throws for any other index. SubCalc children
                            // without an Id are ignored.
                            if (child.Attributes[eXmlMap.SubCalculationId] != null)
                            {
                                int index = Converter.ToInt(child.Attributes[eXmlMap.SubCalculationId].Value);
                                _subCalculations[index] = new SubCalculation(_context, child, definitionContext);
                            }
                        }

                        if (child.Name == eXmlMap.Ranking)
                        {
                            _rankingOptions = new RankingOptions(child);
                        }

                        if (child.Name == eXmlMap.ConditionalFormattings)
                        {
                            ConditionalFormattings = new ConditionalFormattingCollection(child);
                        }

                        if (child.Name == eXmlMap.AdvancedOptions)
                        {
                            // FromAdvancedOptions uses Hashtable.Add, so a second Option element
                            // that repeats a key throws ArgumentException.
                            FromAdvancedOptions(child);
                        }

                        if (child.Name == eXmlMap.Script)
                        {
                            Script = child.InnerText;
                        }

                        if (child.Name == eXmlMap.BaseScript)
                        {
                            BaseScript = child.InnerText;
                        }

                        // The cell format node is only remembered here. It is applied after the
                        // loop, when the main code is final.
                        if (child.Name == eXmlMap.NumberFormatting)
                        {
                            cellFormat = child;
                        }
                    }

                    // Without a CellFormat child, the formatting comes from the merge options by
                    // family: count for codes 0 and 100, percentage for 1, 2 and 101–103, other
                    // for everything else. The result replaces the current NumberFormatting.
                    if (cellFormat == null)
                    {
                        if (IsCount(this[eSubCalculationIndex.Main].CalculationCode))
                        {
                            NumberFormatting = mergeOptions.NumberFormattings.Count.ToNumberFormatting();
                        }
                        else if (IsPercentage(this[eSubCalculationIndex.Main].CalculationCode))
                        {
                            NumberFormatting = mergeOptions.NumberFormattings.Percentage.ToNumberFormatting();
                        }
                        else
                        {
                            NumberFormatting = mergeOptions.NumberFormattings.Other.ToNumberFormatting();
                        }
                    }
                    else
                    {
                        NumberFormatting = new NumberFormatting(cellFormat);
                    }

                    // Order matters. FixImplicit needs the final main code and IsTotalImplicit,
                    // FixAdvancedOptions turns the option text read above into typed values and
                    // adds missing keys, and UpgradeArithmeticScript needs both the code and the
                    // Script.
                    FixImplicit();
                    FixAdvancedOptions();
                    UpgradeArithmeticScript(definitionContext);
                }

                /// <summary>
                /// Analysis-layout reader. Here a missing IsCrossTab, IsRow, IsColumn or Implicit
                /// attribute means false and a missing runTotalsInSubLevel means true, unlike the
                /// native reader, where the flags stay true and the run-totals flag becomes false.
                /// </summary>
                private void FromXml(XmlNode node, IMergeOptions mergeOptions, ref IXTabDefinitionContext definitionContext, ref IPortfolioReport report)
                {
                    XmlNode cellFormat = null;
                    XmlAttributeCollection ca = node.Attributes;
                    _id = GetUniqueIdentifier();
                    _name = Converter.GetXmlValue(_name, ca[eXmlMap.CalculationName]);

                    // Name returns the raw caption just read, not its translation.
                    report.AppendTitle("Import calculation " + Name);

                    IsSelected = Converter.GetXmlValue(true, ca["Selected"]);
                    // Explicit false fallbacks, not the constructor's true, so an imported
                    // calculation shows only in the areas its attributes name.
                    IsCrossTab = Converter.GetXmlValue(false, ca[eXmlMap.CalculationIsCrossTab]);
                    IsRow = Converter.GetXmlValue(false, ca[eXmlMap.CalculationIsRow]);
                    IsColumn = Converter.GetXmlValue(false, ca[eXmlMap.CalculationIsColumn]);
                    IsTotalImplicit = Converter.GetXmlValue(false, ca[eXmlMap.CalculationImplicit]);
                    IsRunTotalsInSubLevel = Converter.GetXmlValue(true, ca[eXmlMap.CalculationRunTotalsInSubLevel]);
                    IsHidden = Converter.GetXmlValue(IsHidden, ca[eXmlMap.CalculationIsHidden]);
                    Display = (eCalculationDisplayType)Converter.GetXmlValue((int)Display, ca[OptDisplay]);
                    this[eSubCalculationIndex.Main].CalculationCode = Converter.GetXmlValue(this[eSubCalculationIndex.Main].CalculationCode, ca[eXmlMap.CalculationCode]);

                    // Sub-calculations are addressed by element names C0 to C2 rather than an Id
                    // attribute. Every unrecognized child is logged to the report and skipped.
                    for (int i = 0; i < node.ChildNodes.Count; ++i)
                    {
                        XmlNode nodeChild = node.ChildNodes[i];
                        switch (nodeChild.Name)
                        {
                            case "C0":
                                _subCalculations[0] = new SubCalculation(_context, nodeChild, eSubCalculationIndex.Main, ref definitionContext, ref report);
                                break;
                            case "C1":
                                _subCalculations[1] = new SubCalculation(_context, nodeChild, eSubCalculationIndex.Row, ref definitionContext, ref report);
                                break;
                            case "C2":
                                _subCalculations[2] = new SubCalculation(_context, nodeChild, eSubCalculationIndex.Column, ref definitionContext, ref report);
                                break;
                            case eXmlMap.Ranking:
                                _rankingOptions = new RankingOptions(nodeChild);
                                break;
                            case eXmlMap.ConditionalFormattings:
                                ConditionalFormattings = new ConditionalFormattingCollection(nodeChild, ref report);
                                break;
                            case eXmlMap.AdvancedOptions:
                                FromAdvancedOptions(nodeChild);
                                break;
                            // Script and base script text is reported and dropped. Script
                            // therefore stays empty, and UpgradeArithmeticScript returns at once
                            // for imported calculations.
                            case eXmlMap.Script:
                                report.Append("The script of calculation is not supported:" + nodeChild.InnerText);
                                break;
                            case eXmlMap.BaseScript:
                                report.Append("The base script of calculation is not supported:" + nodeChild.InnerText);
                                break;
                            // An LSWU child directly under the calculation sets the main
                            // sub-calculation's properties. A C0 element that comes after it
                            // replaces the whole main slot and so discards those properties.
                            case "LSWU":
                                this[eSubCalculationIndex.Main].Properties = ItemPropertiesFactory.FromXml(_context, nodeChild, ref definitionContext, ref report);
                                break;
                            case eXmlMap.NumberFormatting:
                                cellFormat = nodeChild;
                                break;
                            default:
                                report.Append("The node '" + nodeChild.Name + "' from the definition of calculation is not supported");
                                break;
                        }
                    }

                    // Unlike the native reader, this path copies the merge-option fields one by
                    // one onto the existing NumberFormatting object instead of replacing it, with
                    // the same count, percentage and other selection.
                    if (cellFormat == null)
                    {
                        IMergeOptionsNumberFormatting numberFormatting = mergeOptions.NumberFormattings.Other;
                        if (IsCount(this[eSubCalculationIndex.Main].CalculationCode))
                        {
                            numberFormatting = mergeOptions.NumberFormattings.Count;
                        }
                        else if (IsPercentage(this[eSubCalculationIndex.Main].CalculationCode))
                        {
                            numberFormatting = mergeOptions.NumberFormattings.Percentage;
                        }

                        NumberFormatting.Digits = numberFormatting.Digits;
                        NumberFormatting.EnableSmallReplacement = numberFormatting.EnableSmallReplacement;
                        NumberFormatting.EnableZeroReplacement = numberFormatting.EnableZeroReplacement;
                        NumberFormatting.ReplaceSmallBy = numberFormatting.ReplaceSmallBy;                        
                        NumberFormatting.SmallThreshold = numberFormatting.ReplaceSmallThreshold;
                        NumberFormatting.ReplaceZeroBy = numberFormatting.ReplaceZeroBy;
                        NumberFormatting.PercentageSign = numberFormatting.ShowPercentageSign;
                        NumberFormatting.Parenthesis = numberFormatting.WrapTextWithParenthesis;
                    }
                    else
                    {
                        NumberFormatting = new NumberFormatting(cellFormat);
                    }

                    FixImplicit();
                    FixAdvancedOptions();
                    UpgradeArithmeticScript(definitionContext);
                }

                /// <summary>
                /// Rewrites placeholders of the form {n} in arithmetic scripts into Calc(n) calls,
                /// so {3}*{12} becomes Calc(3)*Calc(12). It acts only when a script exists, the
                /// main code is an arithmetic-script code, and the definition version is below 535.
                /// </summary>
                private void UpgradeArithmeticScript(IXTabDefinitionContext definitionContext)
                {
                    if (Script.Length == 0)
                        return;

                    if (!HasArithmeticScript(this[eSubCalculationIndex.Main].CalculationCode))
                        return;

                    // With no definition context or no current settings the version stays 0, so
                    // such scripts are always rewritten.
                    var version = 0;
                    if (definitionContext != null && definitionContext.CurrentXTabSettings != null)
                    {
                        version = definitionContext.CurrentXTabSettings.Version;
                    }
                    if (version >= 535)
                        return;

                    // Group 2 holds the digits alone, so the braces are dropped and only
                    // digit-only placeholders match; {a} is left as it is.
                    Regex regex = new Regex(@"(\{([0-9]+)\})");
                    Script = regex.Replace(Script, "Calc($2)");
                }

                /// <summary>
                /// Copies every attribute of the Option element as a string value;
                /// FixAdvancedOptions converts the types afterwards. A node without attributes
                /// leaves the table unchanged.
                /// </summary>
                private void FromAdvancedOptions(XmlNode node)
                {
                    XmlAttributeCollection xc = node.Attributes;
                    if (xc == null) return;
                    for (int i = 0; i < xc.Count; i++)
                    {
                        AdvancedOptions.Add(xc[i].Name, xc[i].Value);
                    }
                }

                /// <summary>
                /// For implicit totals, the row and column codes come from the default collection
                /// entry whose identifier equals the main code: main 300 gives row 200 and column
                /// 200. The whole default collection is built on each call.
                /// </summary>
                private void FixImplicit()
                {
                    if (!IsTotalImplicit) return;
                    int mainCode = this[eSubCalculationIndex.Main].CalculationCode;
                    ICalculationCollection defaults = GetDefaultCollection(_context);
                    ICalculation implicitCalculation = defaults.GetFromUniqueIdentifier(mainCode.ToString(CultureInfo.InvariantCulture));
                    // Codes with no default entry, such as script codes or CalcCrossRowSig, keep
                    // whatever row and column codes they already have, which is 0 when nothing set
                    // them.
                    if (implicitCalculation == null) return;
                    this[eSubCalculationIndex.Row].CalculationCode = implicitCalculation[eSubCalculationIndex.Row].CalculationCode;
                    this[eSubCalculationIndex.Column].CalculationCode = implicitCalculation[eSubCalculationIndex.Column].CalculationCode;
                }

                /// <summary>
                /// Chooses formatting by family of the main code. With settings, the matching
                /// merge-option formatting replaces NumberFormatting. Without settings, counts keep
                /// it unchanged, percentages get a sign and one digit, and others get one digit.
                /// </summary>
                private void SetDefaultNumberFormatting(IXTabSettings xTabSettings = null)
                {
                    if (IsCount(this[eSubCalculationIndex.Main].CalculationCode))
                    {
                        if (xTabSettings != null)
                        {
                            NumberFormatting = xTabSettings.MergeOptions.NumberFormattings.Count.ToNumberFormatting();
                        }
                    }
                    else if (IsPercentage(this[eSubCalculationIndex.Main].CalculationCode))
                    {
                        if (xTabSettings != null)
                        {
                            NumberFormatting = xTabSettings.MergeOptions.NumberFormattings.Percentage.ToNumberFormatting();
                        }
                        else
                        {
                            NumberFormatting.PercentageSign = true;
                            NumberFormatting.Digits = 1;
                        }   
                    }
                    else
                    {
                        if (xTabSettings != null)
                        {
                            NumberFormatting = xTabSettings.MergeOptions.NumberFormattings.Other.ToNumberFormatting();
                        }
                        else
                        {
                            NumberFormatting.Digits = 1;
                        }
                        
                    }
                }

                /// <summary>
                /// Makes one boolean option present and typed. A missing key gets the default, and
                /// so does an empty value; any other value goes through Converter.ToBoolean and
                /// falls back to the default if that throws. Estimator read as an empty attribute
                /// ends as false.
                /// </summary>
                private void AddAdvancedOptions(string key, bool defaultValue)
                {
                    if (AdvancedOptions.ContainsKey(key))
                    {
                        // A value that is already typed, say true, is not empty as text, so it is
                        // converted again and normally keeps its value. This lets
                        // FixAdvancedOptions run more than once.
                        if (AdvancedOptions[key].ToString() == string.Empty)
                        {
                            AdvancedOptions[key] = defaultValue;
                        }
                        else
                        {
                            try
                            {
                                AdvancedOptions[key] = Converter.ToBoolean(AdvancedOptions[key]);
                            }
                            catch
                            {
                                AdvancedOptions[key] = defaultValue;
                            }
                        }
                    }
                    else
                    {
                        AdvancedOptions.Add(key, defaultValue);
                    }
                }

                private void AddAdvancedOptions(string key, double defaultValue)
                {
                    if (AdvancedOptions.ContainsKey(key))
                    {
                        if (AdvancedOptions[key].ToString() == string.Empty)
                        {
                            AdvancedOptions[key] = defaultValue;
                        }
                        else
                        {
                            try
                            {
                                AdvancedOptions[key] = Converter.ToDouble(AdvancedOptions[key].ToString());
                            }
                            catch
                            {
                                AdvancedOptions[key] = defaultValue;
                            }
                        }
                    }
                    else
                    {
                        AdvancedOptions.Add(key, defaultValue);
                    }
                }

                /// <summary>
                /// Integer variant, converting through Converter.ToInt. Against, Type or Column are
                /// handled this way.
                /// </summary>
                private void AddAdvancedOptions(string key, int defaultValue)
                {
                    if (AdvancedOptions.ContainsKey(key))
                    {
                        if (AdvancedOptions[key].ToString() == string.Empty)
                        {
                            AdvancedOptions[key] = defaultValue;
                        }
                        else
                        {
                            try
                            {
                                AdvancedOptions[key] = Converter.ToInt(AdvancedOptions[key].ToString());
                            }
                            catch
                            {
                                AdvancedOptions[key] = defaultValue;
                            }
                        }
                    }
                    else
                    {
                        AdvancedOptions.Add(key, defaultValue);
                    }
                }

                /// <summary>
                /// String options only need to exist. An existing value, even empty, is kept as it
                /// is.
                /// </summary>
                private void AddAdvancedOptions(string key, string defaultValue)
                {
                    if (!AdvancedOptions.ContainsKey(key))
                    {
                        AdvancedOptions.Add(key, defaultValue);
                    }
                }

                /// <summary>
                /// Fills in and types the options for the main code's family; the first test that
                /// matches wins. Codes in no family get nothing added, and keys read from XML that
                /// no family names stay as strings. Values that convert are kept, so running this
                /// after a read loses no stored setting.
                /// </summary>
                private void FixAdvancedOptions()
                {
                    int code = this[eSubCalculationIndex.Main].CalculationCode;
                    if (HasConfidenceRegularOptions(code))
                    {
                        FixAdvancedOptionsConfidenceRegular();
                    }
                    else if (HasConfidenceStatisticOptions(code))
                    {
                        FixAdvancedOptionsConfidenceStatistics();
                    }
                    else if (IsKhi2(code))
                    {
                        FixAdvancedOptionsKhi2();
                    }
                    else if (IsSignificance(code))
                    {
                        FixAdvancedOptionsSignificance();
                    }
                    else if (IsColumnRowSignificance(code))
                    {
                        FixAdvancedOptionsColumnRowSignificance();
                    }
                    else if (IsAverageNumberOfResponses(code))
                    {
                        FixAdvancedOptionsAverageNumberOfResponses();
                    }
                    else if (IsColOnColSig(code))
                    {
                        FixAdvancedOptionsColOnColSig();
                    }
                    else if (IsPairedPreference(code))
                    {
                        FixAdvancedOptionsPairedPreference();
                    }
                }

                /// <summary>
                /// Interval, percentile and script standard error codes only need a confidence
                /// percentage, 95 by default.
                /// </summary>
                private void FixAdvancedOptionsConfidenceRegular()
                {
                    AddAdvancedOptions(OptPercentage, 95.0);
                }

                /// <summary>
                /// Standard error and CI on mean take the same Percentage option plus two flags,
                /// both false by default.
                /// </summary>
                private void FixAdvancedOptionsConfidenceStatistics()
                {
                    FixAdvancedOptionsConfidenceRegular();
                    AddAdvancedOptions(OptEstimator, false);
                    AddAdvancedOptions(OptUse1, false);
                }

                /// <summary>
                /// Khi2 keeps the dependent and independent selections as strings, empty by
                /// default, plus a threshold of 95.
                /// </summary>
                private void FixAdvancedOptionsKhi2()
                {
                    AddAdvancedOptions(OptDependent, "");
                    AddAdvancedOptions(OptIndependent, "");
                    AddAdvancedOptions(OptThreshold, 95.0);
                }

                /// <summary>
                /// Against defaults to 1 here but to 0 for column/row significance; both use the
                /// shared display and level thresholds.
                /// </summary>
                private void FixAdvancedOptionsSignificance()
                {
                    AddAdvancedOptions(OptAgainst, 1);
                    FixAdvancedOptionsSignicanceShared();
                    AddAdvancedOptions(OptStdDevKnown, false);
                }

                /// <summary>
                /// Column and row significance carry the largest set, including the Student pair
                /// that ToJSONAdvancedOptions writes as one combined entry.
                /// </summary>
                private void FixAdvancedOptionsColumnRowSignificance()
                {
                    AddAdvancedOptions(OptAgainst, 0);
                    FixAdvancedOptionsSignicanceShared();
                    AddAdvancedOptions(OptVsTotal, true);
                    AddAdvancedOptions(OptVsEdgeTotal, false);
                    AddAdvancedOptions(OptMinus, false);
                    AddAdvancedOptions(OptWhereShown, 0);
                    AddAdvancedOptions(OptType, 0);
                    AddAdvancedOptions(OptOn, 0);
                    AddAdvancedOptions(OptBase, 0);
                    AddAdvancedOptions(OptUnweighted, false);
                    AddAdvancedOptions(OptShowLow, false);
                    AddAdvancedOptions(OptShowNormal, true);
                    AddAdvancedOptions(OptShowHigh, false);
                    AddAdvancedOptions(OptStudent, false);
                    AddAdvancedOptions(OptStudentDegrees, 20.0);
                    AddAdvancedOptions(OptColsTested, "");
                    AddAdvancedOptions(OptMessage, "");
                }

                /// <summary>
                /// Display and the three levels shared by both significance families. They are
                /// doubles here, while paired preference gives Display the integer 0.
                /// </summary>
                private void FixAdvancedOptionsSignicanceShared()
                {
                    AddAdvancedOptions(OptDisplay, 5.0);
                    AddAdvancedOptions(OptLow, 90.0);
                    AddAdvancedOptions(OptNormal, 95.0);
                    AddAdvancedOptions(OptHigh, 99.0);
                }

                /// <summary>
                /// Average number of responses selections, with BaseSelection defaulting to -2.
                /// </summary>
                private void FixAdvancedOptionsAverageNumberOfResponses()
                {
                    AddAdvancedOptions(OptResponseSelection, 0);
                    AddAdvancedOptions(OptBaseSelection, -2);
                }

                /// <summary>
                /// Column-on-column test defaults: integer selectors and an unweighted-base flag.
                /// </summary>
                private void FixAdvancedOptionsColOnColSig()
                {
                    AddAdvancedOptions(OptTestType, 0);
                    AddAdvancedOptions(OptColumnSelection, 0);
                    AddAdvancedOptions(OptColumn, 1);
                    AddAdvancedOptions(OptDisplayType, 1);
                    AddAdvancedOptions(OptUnweightedBase, false);
                }

                /// <summary>
                /// Paired preference compares two rows, 1 and 2 by default.
                /// </summary>
                private void FixAdvancedOptionsPairedPreference()
                {
                    AddAdvancedOptions(OptRow1, 1);
                    AddAdvancedOptions(OptRow2, 2);
                    AddAdvancedOptions(OptUnweighted, false);
                    AddAdvancedOptions(OptDisplay, 0);
                }

                #region Interface

                /// <summary>
                /// Returns the raw stored name, which may be a translation key. GetDisplayName
                /// gives the translated text.
                /// </summary>
                public string Name
                {
                    get { return _name; }
                    set 
                    { 
                        // Assigning the current display name is ignored, so writing a shown
                        // translated caption back keeps the key in _name. If _name is calcMean and
                        // its translation is displayed, setting Name to that text leaves calcMean,
                        // and ToXml still writes the key.
                        if (GetDisplayName() == value) return;                       
                        _name = value; 
                    }
                }
                public bool IsCrossTab { get; set; }
                public bool IsRow { get; set; }
                public bool IsColumn { get; set; }
                public bool IsTotalImplicit { get; set; }
                public bool IsRunTotalsInSubLevel { get; set; }
                public bool IsSelected { get; set; }
                public bool IsHidden { get; set; }
                public eCalculationDisplayType Display { get; set; }
                public string Script { get; set; }
                public string BaseScript { get; set; }
                /// <summary>
                /// Reads and writes list slot (int)index. A set stores any ISubCalculation, but
                /// ToAVSCalculation and the constructors cast slots to SubCalculation.
                /// </summary>
                public ISubCalculation this[eSubCalculationIndex index]
                {
                    get { return (ISubCalculation)_subCalculations[(int)index]; }
                    set { _subCalculations[(int)index] = value; }
                }

                /// <summary>
                /// Classifies by the band of the main code. Flat covers 0–99, 200–299, 450–499,
                /// 711–719, 731–739 and 900–999. Cross covers 100–199, 300–449, 500–709, 721–729
                /// and 800–899.
                /// </summary>
                public eCalculationType GetCalculationType()
                {
                    int code = this[eSubCalculationIndex.Main].CalculationCode;
                    if ((code >= 0 && code < CalcCrossCount) ||
                        (code >= 200 && code < 300) ||
                        (code >= CalcFlatScriptSum && code < CalcCrossKhi2) ||
                        (code >= CalcFlatArithScriptNumber && code < 720) ||
                        (code >= CalcFlatArithStatScriptNumber && code < 740) ||
                        (code >= 900 && code < 1000))
                    {
                        return eCalculationType.Flat;
                    }

                    // Codes outside both lists fall through to flat, including negatives, 710,
                    // 720, 730, 740–799 and 1000 upward. So 404 is cross, 452 flat, 722 cross and
                    // 720 flat.
                    if ((code >= CalcCrossCount && code < 200) ||
                        (code >= 300 && code < CalcCrossScriptSum) ||
                        (code >= CalcCrossScriptSum && code < CalcFlatScriptSum) ||
                        (code >= CalcCrossKhi2 && code < CalcCrossArithScriptNumber) ||
                        (code >= CalcCrossArithScriptNumber && code < 710) ||
                        (code >= CalcCrossArithStatScriptNumber && code < 730) ||
                        (code >= 800 && code < 900))
                    {
                        return eCalculationType.Cross;
                    }

                    return eCalculationType.Flat;
                }

                public bool IsNumberFormattingAllowed()
                {
                    return CalculationFactory.IsNumberFormattingAllowed(this[eSubCalculationIndex.Main].CalculationCode);
                }

                public INumberFormatting NumberFormatting { get; set; }

                /// <summary>
                /// Converts into a DorreVan.Calculation. Flags become 1 or 0, and the
                /// sub-calculations, ranking, conditional formattings, options and, when allowed,
                /// number formatting are copied in.
                /// </summary>
                public DorreVan.Calculation ToAVSCalculation()
                {

                    DorreVan.Calculation calc = new DorreVan.Calculation();
                    // The caption is the translated display name, while ToXml writes the raw
                    // _name.
                    calc.strCaption = GetDisplayName();
                    calc.isCrossTab = IsCrossTab ? 1 : 0;
                    calc.isTotalRow = IsRow ? 1 : 0;
                    calc.isTotalColumn = IsColumn ? 1 : 0;
                    calc.isTotalImplicit = IsTotalImplicit ? 1 : 0;
                    calc.isRunTotalInSubLevel = IsRunTotalsInSubLevel ? 1 : 0;
                    calc.isHidden = IsHidden ? 1 : 0;
                    calc.strScript = Script;
                    calc.strBaseScript = BaseScript;

                    DorreVan.Calculation item = calc;
                    // Fills Subs slots 1 to 3. For cross calculations they get Main, Row and
                    // Column in order; for flat ones j is forced to 0, so all three get the main
                    // sub-calculation.
                    for (int i = 0; i < _subCalculations.Count; ++i)
                    {
                        int j = i;
                        if (GetCalculationType() == eCalculationType.Flat) j = 0;
                        item.Subs[i + 1].CopyObject(((SubCalculation)_subCalculations[j]).ToAVSSubCalculation());
                    }

                    // Ranking is copied even when inactive, with its flag set to 0.
                    item.isRankingActive = _rankingOptions.IsActivate ? 1 : 0;
                    item.nRankingType = (short)_rankingOptions.Orientation;
                    item.isRankingAscending = _rankingOptions.IsAscending ? 1 : 0;
                    item.nRankingSignificantDigits = (short)_rankingOptions.SignificantDigit;
                    item.ConditionalFormattings.CopyObject(ConditionalFormattings.ToAVSConditionalFormattings());
                    // Options travel as a single string of key="value" pairs built by
                    // GetAdvancedOptions.
                    item.strAdvancedOptions = GetAdvancedOptions();

                    // For significance codes the number formatting is skipped, and item.Formatting
                    // keeps the values a new DorreVan.Calculation starts with.
                    if (IsNumberFormattingAllowed())
                    {
                        item.Formatting.isUseDefault = 0;
                        item.Formatting.nDigits = (short)NumberFormatting.Digits;
                        item.Formatting.isPercentage = NumberFormatting.PercentageSign ? 1 : 0;
                        item.Formatting.isParenthesis = NumberFormatting.Parenthesis ? 1 : 0;
                        item.Formatting.isBlankForZero = NumberFormatting.EnableZeroReplacement ? 1 : 0;
                        item.Formatting.strBlank = NumberFormatting.ReplaceZeroBy;
                        item.Formatting.isBlankForSmall = NumberFormatting.EnableSmallReplacement ? 1 : 0;
                        item.Formatting.dSmallThreshold = NumberFormatting.SmallThreshold;
                        item.Formatting.strSmallBlank = NumberFormatting.ReplaceSmallBy;
                    }

                    
                    return item;
                }

                /// <summary>
                /// Looks the stored name up in the context's translation when one exists.
                /// </summary>
                public string GetDisplayName()
                {
                    string name = "";
                    if (_context != null && _context.Translation != null)
                    {
                        name = _context.Translation[_name];
                    }
                    // An empty translation falls back to the stored name, so names that are not
                    // keys show as they are.
                    return (name == string.Empty) ? _name : name;
                }

                /// <summary>
                /// Produces text such as Percentage="95" Estimator="0", one pair per option, each
                /// followed by a space. Booleans become 1 or 0, other values use AppendFormat's
                /// current-culture formatting, and the order follows Hashtable enumeration, not
                /// insertion.
                /// </summary>
                private string GetAdvancedOptions()
                {
                    StringBuilder options = new StringBuilder();
                    foreach (string key in AdvancedOptions.Keys)
                    {
                        object value = AdvancedOptions[key];
                        // Only booleans are rewritten. Strings left untyped by FixAdvancedOptions
                        // pass through as text.
                        if (TypeUtil.IsBoolean(value))
                        {
                            value = ((bool)value) ? 1 : 0;
                        }
                        options.AppendFormat("{0}=\"{1}\" ",key, value);
                    }
                    return options.ToString();
                }

                #endregion

                #region Advanced Options
                /// <summary>
                /// Explicit interface member, so code holding a Calculation reaches _rankingOptions
                /// only through ICalculation or the private field.
                /// </summary>
                IRankingOptions ICalculation.RankingOptions
                {
                    get { return _rankingOptions; }
                    set { _rankingOptions = value; }
                }

                /// <summary>
                /// Values are strings right after reading, and bool, double, int or string after
                /// FixAdvancedOptions. Clone and GetAdvancedOptionsAsXml iterate it directly.
                /// </summary>
                public Hashtable AdvancedOptions { get; set; }

                /// <summary>
                /// Replaced as a whole by the readers when a ConditionalFormattings element is
                /// present; otherwise it is the empty collection set by the constructor.
                /// </summary>
                public IConditionalFormattingCollection ConditionalFormattings { get; set; }


                /// <summary>
                /// Writes a Calculation element with the raw name, the selection state and only the
                /// attributes that differ from the constructor defaults. Child parts are built
                /// first, so the element can self-close when every part is empty.
                /// </summary>
                public string ToXml(ref IXTabDefinitionContext definitionContext)
                {
                    StringBuilder node = new StringBuilder();
                    node.Append("<" + eXmlMap.Calculation);
                    node.Append(Converter.GetXmlAttribute(eXmlMap.CalculationName, _name));
                    node.Append(Converter.GetXmlAttribute(eXmlMap.CalculationSelected, IsSelected));
                    if (Display != eCalculationDisplayType.Table) 
                    {
                        node.Append(Converter.GetXmlAttribute(OptDisplay, (int)Display));
                    }
                    if (!IsCrossTab)
                    {
                        node.Append(Converter.GetXmlAttribute(eXmlMap.CalculationIsCrossTab, IsCrossTab));
                    }
                    if (!IsRow)
                    {
                        node.Append(Converter.GetXmlAttribute(eXmlMap.CalculationIsRow, IsRow));
                    }
                    if (!IsColumn)
                    {
                        node.Append(Converter.GetXmlAttribute(eXmlMap.CalculationIsColumn, IsColumn));
                    }
                    if (!IsTotalImplicit)
                    {
                        node.Append(Converter.GetXmlAttribute(eXmlMap.CalculationImplicit, IsTotalImplicit));
                    }

                    // Always written, because the native reader treats a missing
                    // runTotalsInSubLevel as false while new calculations default to true.
                    node.Append(Converter.GetXmlAttribute(eXmlMap.CalculationRunTotalsInSubLevel, IsRunTotalsInSubLevel));
                    if (IsHidden)
                    {
                        node.Append(Converter.GetXmlAttribute(eXmlMap.CalculationIsHidden, IsHidden));
                    }

                    string subCalculationsAsXml = string.Empty;
                    // With default properties and implicit totals only the main CalcCode attribute
                    // is written, and the reader rebuilds the row and column codes through
                    // FixImplicit. Otherwise all three SubCalc elements are written, and the
                    // reader matches them back by Id.
                    if (IsDefaultSubCalculations())
                    {
                        node.Append(Converter.GetXmlAttribute(eXmlMap.CalculationCode, this[eSubCalculationIndex.Main].CalculationCode));
                    }
                    else
                    {
                        subCalculationsAsXml = this[eSubCalculationIndex.Main].ToXml(ref definitionContext);
                        subCalculationsAsXml += this[eSubCalculationIndex.Row].ToXml(ref definitionContext);
                        subCalculationsAsXml += this[eSubCalculationIndex.Column].ToXml(ref definitionContext);
                    }
                    // Inactive ranking and an empty rule list come back as empty strings, which
                    // the final length test relies on.
                    string rankingOptionsAsXml = _rankingOptions.ToXml();
                    string conditionalFormattingsAsXml = ConditionalFormattings.ToXml();
                    string scriptAsXml = string.Empty;
                    if (Script.Length > 0)
                    {
                        // Script text is written as element content through Converter.HTMLEncode;
                        // the native reader takes the element's InnerText.
                        scriptAsXml = "<" + eXmlMap.Script + ">" + Converter.HTMLEncode(Script) + "</" + eXmlMap.Script + ">";
                    }

                    string baseScriptAsXml = string.Empty;
                    if (BaseScript.Length > 0 )
                    {
                        baseScriptAsXml = "<" + eXmlMap.BaseScript + ">" + Converter.HTMLEncode(BaseScript) + "</" + eXmlMap.BaseScript + ">";
                    }

                    // Returns an empty string when there are no options, like the other parts.
                    string advancedOptionsAsXml = GetAdvancedOptionsAsXml();
                    string numberFormattingAsXml = "";
                    if (IsNumberFormattingAllowed())
                    {
                        numberFormattingAsXml = NumberFormatting.ToXml();
                    }

                    // Any non-empty part turns the element into an open and close pair, with
                    // children in a fixed order: sub-calculations, ranking, formats, options,
                    // script, base script, cell format. The reader accepts them in any order.
                    if (subCalculationsAsXml.Length > 0 || rankingOptionsAsXml.Length > 0 || conditionalFormattingsAsXml.Length > 0 || advancedOptionsAsXml.Length > 0 || scriptAsXml.Length > 0 || baseScriptAsXml.Length > 0 || numberFormattingAsXml.Length > 0)
                    {
                        node.Append(">");
                        node.Append(subCalculationsAsXml);
                        node.Append(rankingOptionsAsXml);
                        node.Append(conditionalFormattingsAsXml);
                        node.Append(advancedOptionsAsXml);
                        node.Append(scriptAsXml);
                        node.Append(baseScriptAsXml);
                        node.Append(numberFormattingAsXml);
                        node.Append("</" + eXmlMap.Calculation + ">");
                    }
                    else
                    {
                        node.Append("/>");
                    }

                    return node.ToString();
                }

                /// <summary>
                /// Invariant-culture text of _id. Collections look calculations up by this string;
                /// code 101 in the standard collection gives "101".
                /// </summary>
                public string UniqueIdentifier 
                { 
                    get { return _id.ToString(CultureInfo.InvariantCulture); }
                }

                /// <summary>
                /// Uses the definition context that XTabFactory returns for this calculation's
                /// context.
                /// </summary>
                public string ToXml()
                {
                    IXTabDefinitionContext definitionContext = XTabFactory.GetDefinitionContext(_context);
                    return ToXml(ref definitionContext);
                }

                /// <summary>
                /// Writes every option as an attribute of one Option element using its ToString.
                /// Booleans are written as True or False here, unlike the 1 or 0 form in
                /// GetAdvancedOptions.
                /// </summary>
                private string GetAdvancedOptionsAsXml()
                {
                    if (AdvancedOptions.Count == 0) return string.Empty;
                    StringBuilder node = new StringBuilder();
                    node.Append("<" + eXmlMap.AdvancedOptions);
                    foreach (object key in AdvancedOptions.Keys)
                    {
                        // Keys become attribute names as they are, so any key read from XML is
                        // written back unchanged.
                        node.Append(Converter.GetXmlAttribute(key.ToString(), AdvancedOptions[key].ToString()));
                    }
                    node.Append("/>");
                    return node.ToString();
                }

                /// <summary>
                /// True when all three sub-calculations have default properties and totals are
                /// implicit. The row and column codes themselves are not compared, as FixImplicit
                /// derives them again on reading.
                /// </summary>
                private bool IsDefaultSubCalculations()
                {
                    if (!this[eSubCalculationIndex.Main].Properties.IsDefault())
                    {
                        return false;
                    }
                    if (!this[eSubCalculationIndex.Row].Properties.IsDefault())
                    {
                        return false;
                    }
                    if (!this[eSubCalculationIndex.Column].Properties.IsDefault())
                    {
                        return false;
                    }

                    // An explicit (non-implicit) calculation always writes its sub-calculations,
                    // even with default properties, because its total codes cannot be rebuilt on
                    // reading.
                    return (IsTotalImplicit);                    
                }

                /// <summary>
                /// JSON holding the display name, code, table and chart flags, the dimension, and
                /// only those flags, properties and parts that differ from defaults or apply to the
                /// code.
                /// </summary>
                public string ToJSON(JSONCalculationSettings jsonSettings)
                {
                    JSONBuilder sb = new JSONBuilder();
                    sb.OpenObject();

                    sb.Append("name", GetDisplayName());
                    sb.Append("code", (double)this[eSubCalculationIndex.Main].CalculationCode);
                    // TableAndChart sets both table and chart to true.
                    sb.Append("table", (Display == eCalculationDisplayType.Table || Display == eCalculationDisplayType.TableAndChart));
                    sb.Append("chart", (Display == eCalculationDisplayType.Chart || Display == eCalculationDisplayType.TableAndChart));
                    string dimension = (GetCalculationType() == eCalculationType.Flat) ? "flat" : "cross";

                    // Reference for the flag comparisons below. It is built from the standard
                    // template for the main code, so the code must have one, and its flags are the
                    // constructor defaults.
                    ICalculation defaultCalculation = new Calculation(_context, this[eSubCalculationIndex.Main].CalculationCode);
                    // Main sub-calculation properties are compared with their default values.
                    // Those that match are presumably left out by the builder.
                    sb.Append(this[eSubCalculationIndex.Main].Properties, jsonSettings.XTabDefinitionContext, eJSONItemPropertyCompare.DefaultValue);
                    sb.AppendIfDifferent("hidden", IsHidden, defaultCalculation.IsHidden);
                    sb.AppendIfDifferent("displayAtIntersection", IsCrossTab, defaultCalculation.IsCrossTab);
                    sb.AppendIfDifferent("displayInRows", IsRow, defaultCalculation.IsRow);
                    sb.AppendIfDifferent("displayInColumns", IsColumn, defaultCalculation.IsColumn);
                    sb.AppendIfDifferent("totalImplicit", IsTotalImplicit, defaultCalculation.IsTotalImplicit);
                    sb.AppendIfDifferent("runTotalsInSubLevel", IsRunTotalsInSubLevel, defaultCalculation.IsRunTotalsInSubLevel);

                    // Only cross calculations describe their row and column totals; flat ones
                    // repeat the main sub-calculation.
                    if (GetCalculationType() == eCalculationType.Cross)
                    {
                        string rowSubCalc = ToJSONTotalIn(this[eSubCalculationIndex.Row], jsonSettings);
                        if (rowSubCalc != string.Empty)
                        {
                            sb.Append("totalInRows", rowSubCalc, false);
                        }

                        string columnSubCalc = ToJSONTotalIn(this[eSubCalculationIndex.Column], jsonSettings);
                        if (columnSubCalc != string.Empty)
                        {
                            sb.Append("totalInColumns", columnSubCalc, false);
                        }
                    }
                    sb.Append("dimension", dimension);


                    // Script and base script keys appear only for codes that use them, reformatted
                    // by the adaptor's Beautify when an adaptor is set.
                    if (HasScript(this[eSubCalculationIndex.Main].CalculationCode))
                    {
                        string scriptWritten = Script;
                        if (jsonSettings != null && jsonSettings.Adaptor != null)
                        {
                            scriptWritten = jsonSettings.Adaptor.Beautify(Script);
                        }
                        sb.Append("script", scriptWritten);
                    }

                    if (HasBaseScript(this[eSubCalculationIndex.Main].CalculationCode))
                    {
                        string baseScriptWritten = BaseScript;
                        if (jsonSettings != null && jsonSettings.Adaptor != null)
                        {
                            baseScriptWritten = jsonSettings.Adaptor.Beautify(BaseScript);
                        }
                        sb.Append("baseScript", baseScriptWritten);
                    }

                    
                    // An inactive ranking gives an empty string, so no ranking key is written.
                    string ranking = _rankingOptions.ToJSON();
                    if (ranking != string.Empty)
                    {
                        sb.Append("ranking", ranking, false);
                    }

                    string conditionalFormattings = ConditionalFormattings.ToJSON();
                    if (conditionalFormattings != string.Empty)
                    {
                        sb.Append("conditionalFormattings", conditionalFormattings, false);
                    }

                    // Significance codes skip number formatting here as in ToXml and
                    // ToAVSCalculation.
                    if (IsNumberFormattingAllowed())
                    {
                        string numberFormatting = NumberFormatting.ToJSON();
                        if (numberFormatting != string.Empty)
                        {
                            sb.Append("numberFormatting", numberFormatting, false);
                        }
                    }

                    // The advancedOptions object appears only for codes in the HasAdvancedOptions
                    // families, even if the table holds other keys.
                    if (HasAdvancedOptions(this[eSubCalculationIndex.Main].CalculationCode))
                    {
                        JSONBuilder advancedOptions = ToJSONAdvancedOptions();
                        sb.Append("advancedOptions", advancedOptions);
                    }                    

                    sb.CloseObject();
                    return sb.ToString();
                }

                /// <summary>
                /// Lower-cases the first character, so ColsTested becomes colsTested and vsTotal
                /// stays the same. The name must be non-empty, because Substring(0, 1) throws on an
                /// empty string.
                /// </summary>
                private static string AdvancedOptionsNameForJSON(string name)
                {
                    int length = name.Length;
                    return name.Substring(0, 1).ToLower() + name.Substring(1, length - 1);
                }

                /// <summary>
                /// Writes every option under its JSON name with a JSON type chosen from the stored
                /// value. The Student pair is left out of the loop and written once afterwards.
                /// </summary>
                private JSONBuilder ToJSONAdvancedOptions()
                {
                    JSONBuilder sb = new JSONBuilder();
                    sb.OpenObject();
                    foreach (string option in AdvancedOptions.Keys)
                    {
                        // Skipped here because the pair is written below as one array.
                        if (option == OptStudent || option == OptStudentDegrees)
                            continue;

                        string key = AdvancedOptionsNameForJSON(option);
                        object value = AdvancedOptions[option];

                        // Booleans stay booleans, and values TypeUtil.IsNumber accepts are written
                        // as doubles through their text.
                        if (TypeUtil.IsBoolean(value))
                        {
                            sb.Append(key, (bool)value);
                        }
                        else if (TypeUtil.IsNumber(value))
                        {
                            sb.Append(key, Converter.ToDouble(value.ToString()));
                        }
                        else if (MathUsefull.IsNumber(value))
                        {
                            // Other values MathUsefull.IsNumber accepts go through
                            // Converter.ToInt, so they come out as whole numbers. Anything else is
                            // written as text.
                            sb.Append(key, (double)Converter.ToInt(value));
                        }
                        else
                        {
                            sb.Append(key, value.ToString());
                        }

                    }

                    // The two Student options merge into one studentDegrees array of [flag,
                    // degrees]; the column/row significance defaults give [false, 20]. It is
                    // written only when both keys exist.
                    if (AdvancedOptions.ContainsKey(OptStudent) && AdvancedOptions.ContainsKey(OptStudentDegrees))
                    {
                        var student = Converter.ToBoolean(AdvancedOptions[OptStudent]);
                        var studentDegrees = Converter.ToDouble(AdvancedOptions[OptStudentDegrees].ToString());
                        var studentArray = new ArrayList { student, studentDegrees };
                        sb.Append(AdvancedOptionsNameForJSON(OptStudentDegrees), studentArray);                        
                    }

                    sb.CloseObject();
                    return sb;
                }

                /// <summary>
                /// Writes the total's code plus its properties compared with defaults. The result
                /// always contains the code, so for cross calculations both total keys are written.
                /// </summary>
                private static string ToJSONTotalIn(ISubCalculation subCalculation, JSONCalculationSettings jsonSettings)
                {
                    JSONBuilder sb = new JSONBuilder();
                    sb.OpenObject();
                    sb.Append("code", (double)subCalculation.CalculationCode);
                    sb.Append(subCalculation.Properties, jsonSettings.XTabDefinitionContext, eJSONItemPropertyCompare.DefaultValue);                    
                    sb.CloseObject();
                    return sb.ToString();
                }

                /// <summary>
                /// Deep copy that keeps the same identifier and name, so clone and source share
                /// UniqueIdentifier.
                /// </summary>
                public ICalculation Clone()
                {
                    // This constructor draws an identifier from the shared counter, which _id then
                    // overwrites. It also sets up three sub-calculations that are replaced below.
                    Calculation cloned = new Calculation(_context);
                    cloned.AdvancedOptions = new Hashtable();
                    foreach (object key in AdvancedOptions.Keys)
                    {
                        cloned.AdvancedOptions.Add(key, AdvancedOptions[key]);
                    }
                    cloned.ConditionalFormattings = ConditionalFormattings.Clone();
                    cloned._rankingOptions = _rankingOptions.Clone();
                    // New list with cloned entries in Main, Row, Column order, so the clone's
                    // sub-calculations are independent of this one.
                    cloned._subCalculations = new ArrayList{
                        this[eSubCalculationIndex.Main].Clone(),
                        this[eSubCalculationIndex.Row].Clone(),
                        this[eSubCalculationIndex.Column].Clone()};

                    cloned.IsColumn = IsColumn;
                    cloned.IsCrossTab = IsCrossTab;
                    cloned.IsHidden = IsHidden;
                    cloned.IsRow = IsRow;
                    cloned.IsSelected = IsSelected;
                    cloned.IsTotalImplicit = IsTotalImplicit;
                    cloned.IsRunTotalsInSubLevel = IsRunTotalsInSubLevel;
                    cloned.Display = Display;
                    // The original's identifier is kept, so a collection lookup by identifier
                    // finds either copy.
                    cloned._id = _id;
                    cloned._name = _name;
                    cloned.Script = Script;
                    cloned.BaseScript = BaseScript;
                    cloned.NumberFormatting = NumberFormatting.Clone();
                    return cloned;
                }

                #endregion
            }

            /// <summary>
            /// Collection of calculations with queries over the selected ones and conversion to
            /// DorreVan, XML and JSON.
            /// </summary>
            [Serializable]
            private sealed class CalculationCollection : ExtendedListBase<ICalculation, ICalculationCollection>, ICalculationCollection
            {
                private readonly IContext _context;

                /// <summary>
                /// Every child node of the given element is read as a calculation, in document
                /// order, without checking its name.
                /// </summary>
                public CalculationCollection(IContext context, XmlNode xmlDefinition, IMergeOptions mergeOptions, IXTabDefinitionContext definitionContext)
                {
                    _context = context;
                    for (int i = 0; i < xmlDefinition.ChildNodes.Count; i++)
                    {
                        Add(new Calculation(_context, xmlDefinition.ChildNodes[i], mergeOptions, definitionContext));
                    }
                }

                /// <summary>
                /// Empty collection. The standard and default collection builders fill it with Add.
                /// </summary>
                public CalculationCollection(IContext context)
                {
                    _context = context;
                }

                /// <summary>
                /// True when at least one selected calculation has a column significance main code,
                /// CalcCrossColSig or CalcCrossStatColSig. Unselected calculations never count.
                /// </summary>
                public bool HasColSig()
                {
                    foreach (ICalculation calculation in this)
                    {
                        if (IsColumnSignificance(calculation[eSubCalculationIndex.Main].CalculationCode) && calculation.IsSelected)
                        {
                            return true;
                        }
                    }

                    return false;
                }

                /// <summary>
                /// Same test for the row significance code.
                /// </summary>
                public bool HasRowSig()
                {
                    foreach (ICalculation calculation in this)
                    {
                        if (IsRowSignificance(calculation[eSubCalculationIndex.Main].CalculationCode) && calculation.IsSelected)
                        {
                            return true;
                        }
                    }

                    return false;
                }


                /// <summary>
                /// A missing table or key reads as false. Otherwise the stored value is cast to
                /// bool, which relies on FixAdvancedOptions having typed it; a value still held as
                /// text would make the cast throw InvalidCastException.
                /// </summary>
                private bool GetAdvancedOptionsAsBool(ICalculation calculation, string optionKey)
                {
                    if (calculation.AdvancedOptions == null) return false;
                    if (!calculation.AdvancedOptions.ContainsKey(optionKey)) return false;
                    return (bool)calculation.AdvancedOptions[optionKey];
                }

                /// <summary>
                /// True when any selected column/row significance calculation tests against the
                /// total, option vsTotal, which defaults to true.
                /// </summary>
                public bool TestSigAgainstTotalColumn()
                {
                    foreach (ICalculation calculation in this)
                    {

                        int calculationCode = calculation[eSubCalculationIndex.Main].CalculationCode;
                        if (!(IsColumnRowSignificance(calculationCode) && calculation.IsSelected))
                        {
                            continue;
                        }

                        bool vsTotal = GetAdvancedOptionsAsBool(calculation, OptVsTotal);
                        if (vsTotal) return true;

                    }
                    return false;

                }

                /// <summary>
                /// Same scan for vsEdgeTotal, which defaults to false.
                /// </summary>
                public bool TestSigAgainstTotalEdge()
                {
                    foreach (ICalculation calculation in this)
                    {
                        int calculationCode = calculation[eSubCalculationIndex.Main].CalculationCode;
                        if (!(IsColumnRowSignificance(calculationCode) && calculation.IsSelected))
                        {
                            continue;
                        }

                        bool edgeOfTotal = GetAdvancedOptionsAsBool(calculation, OptVsEdgeTotal);
                        if (edgeOfTotal) return true;

                    }
                    return false;

                }

                #region Interfaces

                /// <summary>
                /// Entries for the table: chart-only calculations are left out.
                /// </summary>
                public Calculations ToAVSCalculations(eCalculationType type)
                {
                    return ToAVSCalculation(type, false);
                }

                public Calculations ToAVSChartCalculation(eCalculationType type)
                {
                    return ToAVSCalculation(type, true);
                }

                /// <summary>
                /// Keeps calculations that are selected, shown in the requested output and of the
                /// requested dimension, converting them in list order. TableAndChart passes both
                /// filters, so such a calculation appears in the table list and in the chart list.
                /// </summary>
                private Calculations ToAVSCalculation(eCalculationType type, bool isChart)
                {
                    Calculations calcs = new Calculations();
                    IEnumerator<ICalculation> enumerator = GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        if (!enumerator.Current.IsSelected)
                        {
                            continue;
                        }

                        if (isChart && enumerator.Current.Display == eCalculationDisplayType.Table)
                        {
                            continue;
                        }
                        if (!isChart && enumerator.Current.Display == eCalculationDisplayType.Chart)
                        {
                            continue;
                        }

                        if (enumerator.Current.GetCalculationType() != type)
                        {
                            continue;
                        }

                        calcs.Add(enumerator.Current.ToAVSCalculation());
                    }
                    return calcs;
                }

                /// <summary>
                /// An empty collection gives an empty string rather than an empty Calculations
                /// element.
                /// </summary>
                public string ToXml(ref IXTabDefinitionContext definitionContext)
                {
                    if (Count == 0) return string.Empty;
                    var sb = new StringBuilder();
                    sb.Append("<" + XmlCalculationCollection + ">");
                    IEnumerator<ICalculation> enumerator = GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        sb.Append(enumerator.Current.ToXml(ref definitionContext));
                    }
                    sb.Append("</" + XmlCalculationCollection + ">");
                    return sb.ToString();
                }

                public string ToXml()
                {
                    IXTabDefinitionContext definitionContext = XTabFactory.GetDefinitionContext(_context);
                    return ToXml(ref definitionContext);
                }

                /// <summary>
                /// Concatenates the JSON of each calculation in list order. Unselected ones are
                /// included only in verbose mode, and the dimension setting keeps all, only flat or
                /// only cross calculations.
                /// </summary>
                public string ToJSON(JSONCalculationSettings jsonSettings)
                {
                    JSONBuilder sb = new JSONBuilder();
                    foreach (ICalculation calculation in this)
                    {
                        if (!(calculation.IsSelected || jsonSettings.Verbose))
                            continue;

                        if ((jsonSettings.Dimension == eJSONCalculationDimension.All) ||
                            (jsonSettings.Dimension == eJSONCalculationDimension.Flat && calculation.GetCalculationType() == eCalculationType.Flat) ||
                            (jsonSettings.Dimension == eJSONCalculationDimension.Cross && calculation.GetCalculationType() == eCalculationType.Cross))
                        {
                            sb.Append(calculation.ToJSON(jsonSettings));
                        }
                    }

                    return sb.ToString();
                }

                /// <summary>
                /// Clones each calculation. Identifiers are kept, so the clone can be searched the
                /// same way.
                /// </summary>
                public ICalculationCollection Clone()
                {
                    CalculationCollection cloned = new CalculationCollection(_context);
                    foreach (ICalculation calculation in this)
                    {
                        cloned.Add(calculation.Clone());
                    }
                    return cloned;
                }

                #endregion
            }

            /// <summary>
            /// One of a calculation's three parts: a code, its position, and properties whose four
            /// ids go into the DorreVan run settings.
            /// </summary>
            [Serializable]
            private class SubCalculation : ISubCalculation
            {
                private readonly IContext _context;

                /// <summary>
                /// Starts with default properties. The code is 0 when built by InitSubCalculations.
                /// </summary>
                public SubCalculation(IContext context, eSubCalculationIndex index, int calculationCode)
                {
                    _context = context;
                    Properties = ItemPropertiesFactory.GetDefault(context);
                    Index = index;
                    CalculationCode = calculationCode;
                }

                /// <summary>
                /// Native SubCalc reader. The index comes from the Id attribute, falling back to
                /// the enum's zero value when absent, and the code from CalcCode. Only the first
                /// LSWU child is read, and the return stops the loop there.
                /// </summary>
                public SubCalculation(IContext context, XmlNode node, IXTabDefinitionContext definitionContext)
                {
                    _context = context;
                    Properties = ItemPropertiesFactory.GetDefault(context);

                    XmlAttributeCollection ca = node.Attributes;
                    Index = (eSubCalculationIndex)Converter.GetXmlValue((int)Index, ca[eXmlMap.SubCalculationId]);
                    CalculationCode = Converter.GetXmlValue(CalculationCode, ca[eXmlMap.SubCalculationCode]);

                    for (int i = 0; i < node.ChildNodes.Count; ++i)
                    {
                        XmlNode nodeChild = node.ChildNodes[i];
                        if (nodeChild.Name != "LSWU")
                        {
                            continue;
                        }
                        Properties = ItemPropertiesFactory.FromXml(_context, nodeChild, definitionContext);
                        return;
                    }
                }

                /// <summary>
                /// Analysis-layout reader. The index comes from the element name chosen by the
                /// caller (C0, C1 or C2), not from an attribute, and properties are read with
                /// report logging.
                /// </summary>
                public SubCalculation(IContext context, XmlNode node, eSubCalculationIndex index, ref IXTabDefinitionContext definitionContext, ref IPortfolioReport report)
                {
                    _context = context;
                    Properties = ItemPropertiesFactory.GetDefault(context);

                    XmlAttributeCollection ca = node.Attributes;
                    Index = index;
                    CalculationCode = Converter.GetXmlValue(CalculationCode, ca[eXmlMap.SubCalculationCode]);

                    for (int i = 0; i < node.ChildNodes.Count; ++i)
                    {
                        XmlNode nodeChild = node.ChildNodes[i];
                        if (nodeChild.Name != "LSWU")
                        {
                            continue;
                        }
                        Properties = ItemPropertiesFactory.FromXml(_context, nodeChild, ref definitionContext, ref report);
                        return;
                    }
                }


                public eSubCalculationIndex Index { get; private set; }
                public int CalculationCode { get; set; }
                public IItemProperties Properties { get; set; }

                /// <summary>
                /// Copies the code and the subpopulation, universe, weighting and level ids into
                /// the run settings of a new DorreVan.SubCalculation.
                /// </summary>
                public DorreVan.SubCalculation ToAVSSubCalculation()
                {
                    DorreVan.SubCalculation calc = new DorreVan.SubCalculation();
                    calc.nCalcCode = CalculationCode;
                    calc.lswuRun.lSubPopulationId = Properties.SubPopulationId;
                    calc.lswuRun.lUniverseId = Properties.UniverseId;
                    calc.lswuRun.lWeightingId = Properties.WeightingId;
                    calc.lswuRun.nLevel = Properties.LevelId;
                    DorreVan.SubCalculation item = calc;
                    return item;
                }

                /// <summary>
                /// Writes the Id, which the native reader uses to choose the slot, and the code. A
                /// properties child is added only when the properties differ from the default.
                /// </summary>
                public string ToXml(ref IXTabDefinitionContext definitionContext)
                {
                    StringBuilder node = new StringBuilder();
                    node.Append("<" + eXmlMap.SubCalculation);
                    node.Append(Converter.GetXmlAttribute(eXmlMap.SubCalculationId, (int)Index));
                    node.Append(Converter.GetXmlAttribute(eXmlMap.SubCalculationCode, CalculationCode));

                    if (Properties.IsDefault())
                    {
                        node.Append("/>");
                    }
                    else
                    {
                        node.Append(">");
                        node.Append(Properties.ToXml(ref definitionContext));
                        node.Append("</" + eXmlMap.SubCalculation + ">");
                    }

                    return node.ToString();
                }

                /// <summary>
                /// Uses the definition context that XTabFactory returns for this sub-calculation's
                /// context.
                /// </summary>
                public string ToXml()
                {
                    IXTabDefinitionContext definitionContext = XTabFactory.GetDefinitionContext(_context);
                    return ToXml(ref definitionContext);
                }

                /// <summary>
                /// Copies index and code and clones the properties, so the copy can be changed
                /// independently.
                /// </summary>
                public ISubCalculation Clone()
                {
                    var cloned = new SubCalculation(_context, Index, CalculationCode);
                    cloned.Properties = Properties.Clone();
                    return cloned;
                }

            }
    #endregion


    #region Is MEthods
            /// <summary>
            /// Count codes, flat or cross. They select the count number formatting on reading and
            /// by default.
            /// </summary>
            public static bool IsCount(int calculationId)
            {
                return (calculationId == CalcFlatCount || calculationId == CalcCrossCount);
            }

            /// <summary>
            /// Flat percentage, cumulated percentage and the three cross percentages. They select
            /// the percentage number formatting.
            /// </summary>
            public static bool IsPercentage(int calculationId)
            {
                return (calculationId == CalcFlatPercentage || calculationId == CalcFlatPercentageCumulated|| calculationId == CalcCrossPercentageAccross || calculationId == CalcCrossPercentageDown || calculationId == CalcCrossPercentageOverall);
            }

            /// <summary>
            /// Codes whose JSON carries advancedOptions. It covers the same families that
            /// FixAdvancedOptions fills: interval, percentile and script standard error; standard
            /// error and CI on mean; Khi2; significance; column/row significance; average number of
            /// responses; column-on-column; paired preference.
            /// </summary>
            public static bool HasAdvancedOptions(int calculationId)
            {                
                return (
                    IsInterval(calculationId)
                    || IsCIOnMean(calculationId) 
                    || IsStandardError(calculationId)
                    || IsScriptStandardError(calculationId)
                    || IsKhi2(calculationId)
                    || IsSignificance(calculationId)
                    || IsColumnRowSignificance(calculationId)
                    || IsPercentile(calculationId)
                    || IsAverageNumberOfResponses(calculationId)
                    || IsColOnColSig(calculationId)
                    || IsPairedPreference(calculationId) );
            }

            /// <summary>
            /// Codes whose script is written to JSON: every regular script code and every
            /// arithmetic one.
            /// </summary>
            public static bool HasScript(int calculationId)
            {
                return (HasRegularScript(calculationId) || HasArithmeticScript(calculationId));
            }

            /// <summary>
            /// Codes that also take a base script: the flat script count, frequency and base, the
            /// cross script count and frequency, and the column and row significance codes.
            /// </summary>
            public static bool HasBaseScript(int calculationId)
            {
                return (calculationId == CalcFlatScriptCount || 
                        calculationId == CalcFlatScriptFrequency || 
                        calculationId == CalcFlatScriptBase ||
                        calculationId == CalcCrossScriptCount ||
                        calculationId == CalcCrossScriptFrequency ||

                        calculationId == CalcCrossColSig ||
                        calculationId == CalcCrossStatColSig ||
                        calculationId == CalcCrossRowSig);
            }

            /// <summary>
            /// Regular script codes: the flat 450–457 and cross 400–407 script codes, plus the
            /// column and row significance codes, which also carry a script.
            /// </summary>
            public static bool HasRegularScript(int calculationId)
            {
                return (calculationId == CalcFlatScriptSum ||
                        calculationId == CalcFlatScriptPercentage ||
                        calculationId == CalcFlatScriptMean ||
                        calculationId == CalcFlatScriptDeviation ||
                        calculationId == CalcFlatScriptStandardError ||
                        calculationId == CalcFlatScriptCount ||
                        calculationId == CalcFlatScriptFrequency ||
                        calculationId == CalcFlatScriptBase ||


                        calculationId == CalcCrossScriptSum ||
                        calculationId == CalcCrossScriptHorizontalPercentage ||
                        calculationId == CalcCrossScriptVerticalPercentage ||
                        calculationId == CalcCrossScriptMean ||
                        calculationId == CalcCrossScriptDeviation ||
                        calculationId == CalcCrossScriptStandardError ||
                        calculationId == CalcCrossScriptCount ||
                        calculationId == CalcCrossScriptFrequency ||

                        calculationId == CalcCrossColSig ||
                        calculationId == CalcCrossStatColSig ||
                        calculationId == CalcCrossRowSig);

            }

            /// <summary>
            /// The eight arithmetic-script codes, flat and cross. UpgradeArithmeticScript rewrites
            /// placeholders only for these.
            /// </summary>
            public static bool HasArithmeticScript(int calculationId)
            {
                return (calculationId == CalcFlatArithScriptNumber ||
                        calculationId == CalcFlatArithScriptString ||
                        calculationId == CalcFlatArithStatScriptNumber ||
                        calculationId == CalcFlatArithStatScriptString ||
                        calculationId == CalcCrossArithScriptNumber ||
                        calculationId == CalcCrossArithScriptString ||
                        calculationId == CalcCrossArithStatScriptNumber ||
                        calculationId == CalcCrossArithStatScriptString);
            }

            /// <summary>
            /// Codes that need only the confidence percentage option.
            /// </summary>
            public static bool HasConfidenceRegularOptions(int calculationId)
            {
                return IsInterval(calculationId) || IsPercentile(calculationId) || IsScriptStandardError(calculationId);
            }

            /// <summary>
            /// Codes that need the percentage plus the Estimator and Use1 flags.
            /// </summary>
            public static bool HasConfidenceStatisticOptions(int calculationId)
            {
                return (IsStandardError(calculationId) || IsCIOnMean(calculationId));
            }

            /// <summary>
            /// False for every significance code (CalcCrossSig, CalcCrossTestValue,
            /// CalcCrossStatSig, column and row significance, column-on-column). For those, ToXml,
            /// ToJSON and ToAVSCalculation do not write number formatting.
            /// </summary>
            public static bool IsNumberFormattingAllowed(int calculationId)
            {
                return !(IsColumnRowSignificance(calculationId) || IsSignificance(calculationId) || IsColOnColSig(calculationId));
            }

            /// <summary>
            /// Confidence interval on mean, lower and upper, flat and cross.
            /// </summary>
            public static bool IsCIOnMean(int calculationId)
            {
                return (calculationId == CalcFlatCIMinus || 
                        calculationId == CalcFlatCIPlus || 
                        calculationId == CalcCrossCIMinus || 
                        calculationId == CalcCrossCIPlus);
            }

            /// <summary>
            /// Only the flat interval codes; no cross interval code is tested here.
            /// </summary>
            public static bool IsInterval(int calculationId)
            {
                return (calculationId == CalcFlatIntervalMinus || 
                        calculationId == CalcFlatIntervalPlus);
            }

            /// <summary>
            /// Statistical standard error codes, flat and cross. The script standard error codes
            /// are tested separately.
            /// </summary>
            public static bool IsStandardError(int calculationId)
            {
                return (calculationId == CalcFlatStatStdErrClosed ||
                        calculationId == CalcCrossStatStdErrNum);                
            }

            public static bool IsScriptStandardError(int calculationId)
            {
                return (calculationId == CalcFlatScriptStandardError || 
                        calculationId == CalcCrossScriptStandardError);
            }

            public static bool IsPercentile(int calculationId)
            {
                return (calculationId == CalcFlatPercentile || 
                        calculationId == CalcCrossPercentile);
            }

            /// <summary>
            /// The Khi2 test code, which takes the Dependent, Independent and Threshold options.
            /// </summary>
            public static bool IsKhi2(int calculationId)
            {
                return (calculationId == CalcCrossKhi2);
            }

            /// <summary>
            /// Significance codes that take Against 1 and StdDevKnown, unlike the column/row
            /// family.
            /// </summary>
            public static bool IsSignificance(int calculationId)
            {
                return (calculationId == CalcCrossSig ||
                        calculationId == CalcCrossStatSig ||
                        calculationId == CalcCrossTestValue);
            }

            /// <summary>
            /// Column or row significance. These codes take the largest option set and are the ones
            /// the collection's vsTotal and vsEdgeTotal queries inspect.
            /// </summary>
            public static bool IsColumnRowSignificance(int calculationId)
            {
                return IsColumnSignificance(calculationId) || IsRowSignificance(calculationId);
            }

            public static bool IsColumnSignificance(int calculationId)
            {
                return (calculationId == CalcCrossColSig || calculationId == CalcCrossStatColSig);
            }

            public static bool IsRowSignificance(int calculationId)
            {
                return (calculationId == CalcCrossRowSig);
            }

            /// <summary>
            /// Average number of responses, flat and cross.
            /// </summary>
            public static bool IsAverageNumberOfResponses(int calculationId)
            {
                return (calculationId == CalcFlatAvgNumResponses || calculationId == CalcCrossAvgNumResponses);
            }

            /// <summary>
            /// Column-on-column significance, which has its own option set.
            /// </summary>
            public static bool IsColOnColSig(int calculationId)
            {
                return (calculationId == CalcCrossColOnColSig);
            }

            public static bool IsPairedPreference(int calculationId)
            {
                return (calculationId == CalcCrossPairedPreference);
            }

#endregion

            /// <summary>
            /// New rule with the parameterless defaults: all areas, Between, both bounds 0.
            /// </summary>
            public static IConditionalFormatting GetConditionalFormatting()
            {
                return new ConditionalFormatting();
            }

            public static IConditionalFormattingCollection GetConditionalFormattingCollection()
            {
                return new ConditionalFormattingCollection();
            }

            

            /// <summary>
            /// Blank calculation with codes 0 and a freshly drawn identifier.
            /// </summary>
            public static ICalculation GetCalculation(IContext context)
            {
                return new Calculation(context);
            }

            /// <summary>
            /// Calculation from a standard code without merge settings. The code must exist in the
            /// default-type standard collection.
            /// </summary>
            public static ICalculation GetCalculation(IContext context, int code)
            {
                return new Calculation(context, code);
            }

            /// <summary>
            /// Like the overload above, but formatting is taken from the settings' merge options
            /// when they are given.
            /// </summary>
            public static ICalculation GetCalculation(IContext context, int code, IXTabSettings xTabSettings)
            {
                return new Calculation(context, code, xTabSettings);
            }

            /// <summary>
            /// Reads one calculation in the analysis layout and logs to the report.
            /// </summary>
            public static ICalculation GetCalculationFromXmlAnalyse(IContext context, XmlNode node, IMergeOptions mergeOptions, ref IXTabDefinitionContext definitionContext, ref IPortfolioReport report)
            {
                return new Calculation(context, node, mergeOptions, ref definitionContext, ref report);
            }

            /// <summary>
            /// Empty collection for the given context.
            /// </summary>
            public static ICalculationCollection GetCollection(IContext context)
            {
                return new CalculationCollection(context);
            }

            /// <summary>
            /// Reads a native Calculations element, one calculation per child node.
            /// </summary>
            public static ICalculationCollection GetCollection(IContext context, XmlNode myNode, IMergeOptions mergeOptions, IXTabDefinitionContext definitionContext)
            {
                return new CalculationCollection(context, myNode, mergeOptions, definitionContext);
            }

            /// <summary>
            /// Builds the catalog of standard calculations with translated names. Each entry takes
            /// its main code as identifier, so GetFromUniqueIdentifier(code) finds it. The
            /// collection type trims the catalog: Sort drops every flat entry and some cross ones,
            /// and Totals drops the cross section and some flat entries.
            /// </summary>
            public static ICalculationCollection GetStandardCollection(IContext context, eCalculationCollectionType collectionType = eCalculationCollectionType.Default)
            {
                ICalculationCollection collection = new CalculationCollection(context);

                // Fallback language id when the context has no user.
                int languageId = 2057;
                Translation translation = null;
                if (context != null && context.User != null)
                {
                    languageId = context.User.LanguageId;
                    translation = context.Translation;
                }
                // The context's translation is used only when the context has a user. Otherwise a
                // translation is fetched by language id, even if the context holds one.
                if (translation == null)
                {
                    translation = Translation.GetTranslation(languageId);
                }

                // A Sort collection skips this whole flat section.
                bool isCalculationForSort = collectionType == eCalculationCollectionType.Sort;
                if (!isCalculationForSort)
                {
				    // Flat entries repeat their code for all three sub-calculations.
				    collection.Add(new Calculation(context, CalcFlatCount, translation["calcCounts"], CalcFlatCount, CalcFlatCount, CalcFlatCount));
                    collection.Add(new Calculation(context, CalcFlatPercentage, translation["calcPercentage"], CalcFlatPercentage, CalcFlatPercentage, CalcFlatPercentage));
                    collection.Add(new Calculation(context, CalcFlatPercentageCumulated, translation["calcCumulatedPercentage"], CalcFlatPercentageCumulated, CalcFlatPercentageCumulated, CalcFlatPercentageCumulated));
                    // Some codes have no named constant; they are used by their value alone.
                    collection.Add(new Calculation(context, 3, translation["calcAnsweringFrequency"], 3, 3, 3));
                    collection.Add(new Calculation(context, 4, translation["calcMentionRate"], 4, 4, 4));
                    collection.Add(new Calculation(context, 5, translation["calcAskedFrequency"], 5, 5, 5));
                    collection.Add(new Calculation(context, CalcFlatIntervalMinus, translation["calcInterval(-)"], CalcFlatIntervalMinus, CalcFlatIntervalMinus, CalcFlatIntervalMinus));
                    collection.Add(new Calculation(context, CalcFlatIntervalPlus, translation["calcInterval(+)"], CalcFlatIntervalPlus, CalcFlatIntervalPlus, CalcFlatIntervalPlus));
                    collection.Add(new Calculation(context, 8, translation["calcWeightingCoefficient"], 8, 8, 8));
                    collection.Add(new Calculation(context, 9, translation["calcEffectiveBase"], 9, 9, 9));
                    // Totals collections leave out the response-mode and
                    // average-number-of-responses entries.
                    if (collectionType != eCalculationCollectionType.Totals)
                    {
                        collection.Add(new Calculation(context, 900, translation["calcResponseMode"], 900, 900, 900));
                        collection.Add(new Calculation(context, CalcFlatAvgNumResponses, translation["calcAvgNumResponses"], CalcFlatAvgNumResponses, CalcFlatAvgNumResponses, CalcFlatAvgNumResponses));
                    }

                    // The flat statistics in the 200 band are present in every collection type
                    // except Sort.
                    collection.Add(new Calculation(context, 200, translation["calcMean"], 200, 200, 200));
					collection.Add(new Calculation(context, 201, translation["calcStandardDeviation"], 201, 201, 201));
					collection.Add(new Calculation(context, 202, translation["calcNumberOfResponses"], 202, 202, 202));
					collection.Add(new Calculation(context, 203, translation["calcNumberOfDK"], 203, 203, 203));
					collection.Add(new Calculation(context, 204, translation["calcSum"], 204, 204, 204));
					collection.Add(new Calculation(context, 205, translation["calcMinimum"], 205, 205, 205));
					collection.Add(new Calculation(context, 206, translation["calcMaximum"], 206, 206, 206));
					collection.Add(new Calculation(context, CalcFlatStatStdErrClosed, translation["calcStandardError"], CalcFlatStatStdErrClosed, CalcFlatStatStdErrClosed, CalcFlatStatStdErrClosed));
					collection.Add(new Calculation(context, CalcFlatCIMinus, translation["calcCIOnMean(-)"], CalcFlatCIMinus, CalcFlatCIMinus, CalcFlatCIMinus));
					collection.Add(new Calculation(context, CalcFlatCIPlus, translation["calcCIOnMean(+)"], CalcFlatCIPlus, CalcFlatCIPlus, CalcFlatCIPlus));
					collection.Add(new Calculation(context, 210, translation["calcVariance"], 210, 210, 210));
					collection.Add(new Calculation(context, 211, translation["calcMedian"], 211, 211, 211));
				    collection.Add(new Calculation(context, 212, translation["calcSmoothingCoefficient"], 212, 212, 212));
				    collection.Add(new Calculation(context, 213, translation["calcAsymetryCoefficient"], 213, 213, 213));
                    collection.Add(new Calculation(context, 214, translation["calcGiniCoefficient"], 214, 214, 214));
                    collection.Add(new Calculation(context, 215, translation["calcStdDevEstimator"], 215, 215, 215));
                    collection.Add(new Calculation(context, 216, translation["calcMode"], 216, 216, 216));
                    collection.Add(new Calculation(context, CalcFlatPercentile, translation["calcPercentile"], CalcFlatPercentile, CalcFlatPercentile, CalcFlatPercentile));

                    // Totals collections also leave out the flat script and arithmetic entries.
                    if (collectionType != eCalculationCollectionType.Totals)
                    {
                        // Script and arithmetic entries have no row or column totals and pass -1
                        // for both.
                        collection.Add(new Calculation(context, 450, translation["calcScriptSum"], 450, -1, -1));
                        collection.Add(new Calculation(context, 451, translation["calcScriptPercentage"], 451, -1, -1));
                        collection.Add(new Calculation(context, 452, translation["calcScriptMean"], 452, -1, -1));
                        collection.Add(new Calculation(context, 453, translation["calcScriptStandardDeviation"], 453, -1, -1));
                        collection.Add(new Calculation(context, 454, translation["calcScriptStandardError"], 454, -1, -1));
                        collection.Add(new Calculation(context, 455, translation["calcScriptCount"], 455, -1, -1));
                        collection.Add(new Calculation(context, 456, translation["calcScriptFrequency"], 456, -1, -1));
                        collection.Add(new Calculation(context, 457, translation["calcScriptBase"], 457, -1, -1));

                        // Arithmetic-script entries; scripts read for these codes may be rewritten
                        // by UpgradeArithmeticScript.
                        collection.Add(new Calculation(context, 711, translation["calcArithmeticNumber"], 711, -1, -1));
                        collection.Add(new Calculation(context, 712, translation["calcArithmeticString"], 712, -1, -1));
                        collection.Add(new Calculation(context, 731, translation["calcArithmeticStatNumber"], 731, -1, -1));
                        collection.Add(new Calculation(context, 732, translation["calcArithmeticStatString"], 732, -1, -1));
                    }
                }

                // The whole cross section is left out of a Totals collection.
                if (collectionType != eCalculationCollectionType.Totals)
                {
                    // Cross entries name flat codes for their totals. Percentage across (101)
                    // totals rows with code 1 and columns with code 9, and percentage down swaps
                    // them.
                    collection.Add(new Calculation(context, 100, translation["calcCounts"], 100, 0, 0));
                    collection.Add(new Calculation(context, 101, translation["calcPercentageAccross"], 101, 1, 9));
                    collection.Add(new Calculation(context, 102, translation["calcPercentageDown"], 102, 9, 1));
                    collection.Add(new Calculation(context, 103, translation["calcOverallPercentage"], 103, 1, 1));

                    // Significance entries have no totals (-1), and FixAdvancedOptions fills their
                    // option defaults as they are built.
                    collection.Add(new Calculation(context, CalcCrossSig, translation["calcSignificance"], CalcCrossSig, -1, -1));
                    collection.Add(new Calculation(context, 105, translation["calcCountsWhenIndependent"], 105, 0, 0));
                    collection.Add(new Calculation(context, CalcCrossTestValue, translation["calcTestValue"], CalcCrossTestValue, -1, -1));
                    collection.Add(new Calculation(context, 107, translation["calcAffinityIndex"], 107, -1, -1));
                    collection.Add(new Calculation(context, CalcCrossColSig, translation["calcColSignificativity"], CalcCrossColSig, -1, -1));
                    collection.Add(new Calculation(context, 109, translation["calcZScoreClosed"], 109, -1, -1));
                    collection.Add(new Calculation(context, CalcCrossRowSig, translation["calcRowSig"], CalcCrossRowSig, -1, -1));
                    // Effective base totals both ways with the flat code 9.
                    collection.Add(new Calculation(context, 111, translation["calcEffectiveBase"], 111, 9, 9));
                    // Mention rates total only in one direction and pass -1 for the other.
                    collection.Add(new Calculation(context, 112, translation["calcMentionRateAcross"], 112, 4, -1));
                    collection.Add(new Calculation(context, 113, translation["calcMentionRateDown"], 113, -1, 4));
                    collection.Add(new Calculation(context, CalcCrossColOnColSig, translation["calcColOnColSig"], CalcCrossColOnColSig, -1, -1));

                    // Sort collections skip the response-mode and average-number-of-responses
                    // entries.
                    if (collectionType != eCalculationCollectionType.Sort)
                    {
                        collection.Add(new Calculation(context, 800, translation["calcResponseMode"], 800, -1, -1));
                        collection.Add(new Calculation(context, CalcCrossAvgNumResponses, translation["calcAvgNumResponses"], CalcCrossAvgNumResponses, -1, -1));
                    }

                    // Cross statistics in the 300 band total with the matching flat code in the
                    // 200 band, as 300 with 200.
                    collection.Add(new Calculation(
                        context,
                        300,
                        translation["calcMean"],
                        300, 200, 200));
                    collection.Add(new Calculation(
                        context,
                        301,
                        translation["calcStandardDeviation"],
                        301, 201, 201));
                    collection.Add(new Calculation(
                        context,
                        302,
                        translation["calcNumberOfResponses"],
                        302, 202, 202));
                    collection.Add(new Calculation(
                        context,
                        303,
                        translation["calcNumberOfDK"],
                        303, 203, 203));
                    collection.Add(new Calculation(
                        context,
                        304,
                        translation["calcSum"],
                        304, 204, 204));
                    collection.Add(new Calculation(
                        context,
                        305,
                        translation["calcMinimum"],
                        305, 205, 205));
                    collection.Add(new Calculation(
                        context,
                        306,
                        translation["calcMaximum"],
                        306, 206, 206));
                    // Statistical standard error totals with the flat standard error code, and
                    // FixAdvancedOptions adds its confidence options.
                    collection.Add(new Calculation(
                        context,
                        CalcCrossStatStdErrNum,
                        translation["calcStandardError"],
                        CalcCrossStatStdErrNum, CalcFlatStatStdErrClosed, CalcFlatStatStdErrClosed));
                    collection.Add(new Calculation(
                        context,
                        CalcCrossCIMinus,
                        translation["calcCIOnMean(-)"],
                        CalcCrossCIMinus, CalcFlatCIMinus, CalcFlatCIMinus));
                    collection.Add(new Calculation(
                        context,
                        CalcCrossCIPlus,
                        translation["calcCIOnMean(+)"],
                        CalcCrossCIPlus, CalcFlatCIPlus, CalcFlatCIPlus));
                    collection.Add(new Calculation(
                        context,
                        310,
                        translation["calcVariance"],
                        310, 210, 210));
                    collection.Add(new Calculation(
                        context,
                        311,
                        translation["calcMedian"],
                        311, 211, 211));
                    // Statistical significance entries have no totals.
                    collection.Add(new Calculation(
                        context,
                        CalcCrossStatSig,
                        translation["calcSignificance"],
                        CalcCrossStatSig, -1, -1));
                    collection.Add(new Calculation(
                        context,
                        CalcCrossStatColSig,
                        translation["calcColSignificativity"],
                        CalcCrossStatColSig, -1, -1));
                    collection.Add(new Calculation(
                        context,
                        314,
                        translation["calcZScoreNumeric"],
                        314, -1, -1));
                    collection.Add(new Calculation(
                        context,
                        315,
                        translation["calcStdDevEstimator"],
                        315, 215, 215));
				    collection.Add(new Calculation(
                        context,
                        316,
                        translation["calcMode"],
                        316, 216, 216));
                    collection.Add(new Calculation(
                        context,
                        CalcCrossPercentile,
                        translation["calcPercentile"],
                        CalcCrossPercentile, CalcFlatPercentile, CalcFlatPercentile));

                    // Cross script entries are kept for Sort collections but have no totals.
                    collection.Add(new Calculation(context, CalcCrossScriptSum, translation["calcScriptSum"], CalcCrossScriptSum, -1, -1));
                    collection.Add(new Calculation(context, CalcCrossScriptHorizontalPercentage, translation["calcScriptHPercentage"], CalcCrossScriptHorizontalPercentage, -1, -1));
                    collection.Add(new Calculation(context, CalcCrossScriptVerticalPercentage, translation["calcScriptVPercentage"], CalcCrossScriptVerticalPercentage, -1, -1));
                    collection.Add(new Calculation(context, CalcCrossScriptMean, translation["calcScriptMean"], CalcCrossScriptMean, -1, -1));
                    collection.Add(new Calculation(context, CalcCrossScriptDeviation, translation["calcScriptStandardDeviation"], CalcCrossScriptDeviation, -1, -1));
                    collection.Add(new Calculation(context, CalcCrossScriptStandardError, translation["calcScriptStandardError"], CalcCrossScriptStandardError, -1, -1));
                    collection.Add(new Calculation(context, CalcCrossScriptCount, translation["calcScriptCount"], CalcCrossScriptCount, -1, -1));
                    collection.Add(new Calculation(context, CalcCrossScriptFrequency, translation["calcScriptFrequency"], CalcCrossScriptFrequency, -1, -1));

                    // Sort collections also skip the Khi2, paired preference and correlation tests
                    // and the cross arithmetic entries.
                    if (collectionType != eCalculationCollectionType.Sort)
                    {
                        collection.Add(new Calculation(context, CalcCrossKhi2, translation["calcTestKhi2"], CalcCrossKhi2, -1, -1));
                        collection.Add(new Calculation(context, CalcCrossPairedPreference, translation["calcTestPairedPreference"], CalcCrossPairedPreference, -1, -1));
                        collection.Add(new Calculation(context, 502, translation["calcTestCorrelation"], 502, -1, -1));

                        collection.Add(new Calculation(context, CalcCrossArithScriptNumber, translation["calcArithmeticNumber"], CalcCrossArithScriptNumber, -1, -1));
                        collection.Add(new Calculation(context, CalcCrossArithScriptString, translation["calcArithmeticString"], CalcCrossArithScriptString, -1, -1));
                        collection.Add(new Calculation(context, CalcCrossArithStatScriptNumber, translation["calcArithmeticStatNumber"], CalcCrossArithStatScriptNumber, -1, -1));
                        collection.Add(new Calculation(context, CalcCrossArithStatScriptString, translation["calcArithmeticStatString"], CalcCrossArithStatScriptString, -1, -1));
                    }
                }

                return collection;
            }

            /// <summary>
            /// Smaller reference set that FixImplicit searches for implicit row and column codes.
            /// Names are untranslated keys, which GetDisplayName translates when shown. Counts,
            /// percentage and mean are pre-selected for both dimensions, and both counts entries
            /// are shown as table and chart.
            /// </summary>
            public static ICalculationCollection GetDefaultCollection(IContext context)
            {
                ICalculationCollection collection = new CalculationCollection(context);
                collection.Add(new Calculation(context, 0, "calcCounts", 0, 0, 0));
                // Count - 1 addresses the entry just added, so each change applies to the
                // preceding Add.
                collection[collection.Count - 1].IsSelected = true;
                collection[collection.Count - 1].Display = eCalculationDisplayType.TableAndChart;

                collection.Add(new Calculation(context, 1, "calcPercentage", 1, 1, 1));
                collection[collection.Count - 1].IsSelected = true;

                collection.Add(new Calculation(context, 2, "calcCumulatedPercentage", 2, 2, 2));
                collection.Add(new Calculation(context, 3, "calcAnsweringFrequency", 3, 3, 3));
                collection.Add(new Calculation(context, 4, "calcMentionRate", 4, 4, 4));
                collection.Add(new Calculation(context, 5, "calcAskedFrequency", 5, 5, 5));
                collection.Add(new Calculation(context, 6, "calcInterval(-)", 6, 6, 6));
                collection.Add(new Calculation(context, 7, "calcInterval(+)", 7, 7, 7));
                collection.Add(new Calculation(context, 8, "calcWeightingCoefficient", 8, 8, 8));
                collection.Add(new Calculation(context, 9, "calcEffecitveBase", 9, 9, 9));

                // Flat statistics have the same code for all three parts, so implicit totals for
                // them stay unchanged.
                collection.Add(new Calculation(
                    context,
                    200,
                    "calcMean",
                    200, 200, 200));
                collection[collection.Count - 1].IsSelected = true;
                collection.Add(new Calculation(
                    context,
                    201,
                    "calcStandardDeviation",
                    201, 201, 201));
                collection.Add(new Calculation(
                    context,
                    202,
                    "calcNumberOfResponses",
                    202, 202, 202));
                collection.Add(new Calculation(
                    context,
                    203,
                    "calcNumberOfDK",
                    203, 203, 203));
                collection.Add(new Calculation(
                    context,
                    204,
                    "calcSum",
                    204, 204, 204));
                collection.Add(new Calculation(
                    context,
                    205,
                    "calcMinimum",
                    205, 205, 205));
                collection.Add(new Calculation(
                    context,
                    206,
                    "calcMaximum",
                    206, 206, 206));
                collection.Add(new Calculation(
                    context,
                    207,
                    "calcStandardError",
                    207, 207, 207));
                collection.Add(new Calculation(
                    context,
                    208,
                    "calcCIOnMean(-)",
                    208, 208, 208));
                collection.Add(new Calculation(
                    context,
                    209,
                    "calcCIOnMean(+)",
                    209, 209, 209));
                collection.Add(new Calculation(
                    context,
                    210,
                    "calcVariance",
                    210, 210, 210));
                collection.Add(new Calculation(
                    context,
                    211,
                    "calcMedian",
                    211, 211, 211));
                collection.Add(new Calculation(
                    context,
                    212,
                    "calcSmoothingCoefficient",
                    212, 212, 212));
                collection.Add(new Calculation(
                    context,
                    213,
                    "calcAsymetryCoefficient",
                    213, 213, 213));
                collection.Add(new Calculation(
                    context,
                    214,
                    "calcGiniCoefficient",
                    214, 214, 214));
                collection.Add(new Calculation(
                    context,
                    215,
                    "calcStdDevEstimator",
                    215, 215, 215));
                collection.Add(new Calculation(
                    context,
                    216,
                    "calcMode",
                    216, 216, 216));
                collection.Add(new Calculation(
                    context,
                    217,
                    "calcPercentile",
                    217, 217, 217));

                // Cross counts total with flat counts in both directions, which is what
                // FixImplicit copies for code 100.
                collection.Add(new Calculation(context, 100, "calcCounts", 100, 0, 0));
                collection[collection.Count - 1].IsSelected = true;
                collection[collection.Count - 1].Display = eCalculationDisplayType.TableAndChart;

                // FixImplicit gives percentage across row code 1 and column code 9 from this
                // entry.
                collection.Add(new Calculation(context, 101, "calcPercentageAccross", 101, 1, 9));
                collection[collection.Count - 1].IsSelected = true;

                collection.Add(new Calculation(context, 102, "calcPercentageDown", 102, 9, 1));
                collection.Add(new Calculation(context, 103, "calcOverallPercentage", 103, 1, 1));

                // Codes in the 104–109 range total with -1 or, for 105, with counts. Codes such as
                // CalcCrossRowSig and CalcCrossColOnColSig have no entry, so FixImplicit leaves
                // their totals untouched.
                collection.Add(new Calculation(context, 104, "calcSignificance", 104, -1, -1));
                collection.Add(new Calculation(context, 105, "calcCountsWhenIndependent", 105, 0, 0));
                collection.Add(new Calculation(context, 106, "calcTestValue", 106, -1, -1));
                collection.Add(new Calculation(context, 107, "calcAffinityIndex", 107, -1, -1));
                collection.Add(new Calculation(context, 108, "calcColSignificativity", 108, -1, -1));
                collection.Add(new Calculation(context, 109, "calcZScoreClosed", 109, -1, -1));

                // Cross means and the other 300-band statistics total with their 200-band flat
                // codes.
                collection.Add(new Calculation(
                    context,
                    300,
                    "calcMean",
                    300, 200, 200));
                collection[collection.Count - 1].IsSelected = true;
                collection.Add(new Calculation(
                    context,
                    301,
                    "calcStandardDeviation",
                    301, 201, 201));
                collection.Add(new Calculation(
                    context,
                    302,
                    "calcNumberOfResponses",
                    302, 202, 202));
                collection.Add(new Calculation(
                    context,
                    303,
                    "calcNumberOfDK",
                    303, 203, 203));
                collection.Add(new Calculation(
                    context,
                    304,
                    "calcSum",
                    304, 204, 204));
                collection.Add(new Calculation(
                    context,
                    305,
                    "calcMinimum",
                    305, 205, 205));
                collection.Add(new Calculation(
                    context,
                    306,
                    "calcMaximum",
                    306, 206, 206));
                collection.Add(new Calculation(
                    context,
                    307,
                    "calcStandardError",
                    307, 207, 207));
                collection.Add(new Calculation(
                    context,
                    308,
                    "calcCIOnMean(-)",
                    308, 208, 208));
                collection.Add(new Calculation(
                    context,
                    309,
                    "calcCIOnMean(+)",
                    309, 209, 209));
                collection.Add(new Calculation(
                    context,
                    310,
                    "calcVariance",
                    310, 210, 210));
                collection.Add(new Calculation(
                    context,
                    311,
                    "calcMedian",
                    311, 211, 211));
                collection.Add(new Calculation(
                    context,
                    312,
                    "calcSignificance",
                    312, -1, -1));
                collection.Add(new Calculation(
                    context,
                    313,
                    "calcColSignificativity",
                    313, -1, -1));
                collection.Add(new Calculation(
                    context,
                    314,
                    "calcZScoreNumeric",
                    314, -1, -1));
                collection.Add(new Calculation(
                    context,
                    315,
                    "calcStdDevEstimator",
                    215, 215, 215));
                return collection;
            }


        }

}
