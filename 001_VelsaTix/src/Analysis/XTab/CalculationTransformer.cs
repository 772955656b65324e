/*
 * Converts calculation definitions between XML and in-memory ICalculation objects, through a
 * factory that hands out one of two private transformers. The current transformer only writes: it
 * turns a collection into a flat list of single-tag elements and refuses to read. The 5.2
 * transformer only reads: when constructed it queries the database once for a map from calculation
 * id to translation key. GetCollection then walks a CList node, and GetObject fills each
 * calculation from its attributes and from its script, conditional-formatting and advanced-option
 * children. The map supplies a name when none was stored, and a wrong node name is reported by
 * returning null and recording LastException.
 */
using System;
using System.Xml;
using System.Text;
using System.Data;
using System.Collections;
using System.Collections.Generic;

using MelveZo;
using VelsaTix;
using TelneNo;
using Analysis.UserData;

namespace Analysis.XTab
{
    /// <summary>
    /// Chooses the transformer for a format version; callers only ever see the
    /// ICalculationTransformer interface.
    /// </summary>
    public sealed class CalculationTransformerFactory
    {
        /// <summary>
        /// LastVersion and Version53 share the value 53, so they are the same enum value and the
        /// switch below needs only one case for both.
        /// </summary>
        public enum eCalculationTransformerVersion
        {
            LastVersion = 53,
            Version53 = 53,
            Version52 = 52
        }

        /// <summary>
        /// Returns the current writer, the same object type as asking for LastVersion.
        /// </summary>
        [CLSCompliant(false)]
        public static ICalculationTransformer GetTransformer()
        {
            return new CalculationTransformer();
        }

        [CLSCompliant(false)]
        public static ICalculationTransformer GetTransformer(eCalculationTransformerVersion Version)
        {
            // Version53 lands on the LastVersion case because both are 53, and Version52 gets the
            // 5.2 reader; any other integer cast to the enum, such as 51, matches no case and gets
            // null.
            switch (Version)
            {
                case eCalculationTransformerVersion.LastVersion :      return new CalculationTransformer();
                case eCalculationTransformerVersion.Version52 :        return new CalculationTransformerFrom52();
            }

            return null;
        }



        /// <summary>
        /// Writer for the current format. Its reading methods throw NotSupportedException, and
        /// nothing here assigns m_MyLastException, so LastException stays null.
        /// </summary>
        private class CalculationTransformer : ICalculationTransformer
        {
            #region XMLNames
            /// <summary>
            /// These short names make up the written format, so changing any of them changes the
            /// XML that is produced.
            /// </summary>
            private const string XML_NAME_ROOT = "r";
            private const string XML_NAME_ITEM = "c";
            private const string XML_ATT_KEY = "k";
            private const string XML_ATT_TYPE = "t";
            private const string XML_ATT_NAME = "n";
            private const string XML_ATT_IS_CHECKED = "isC";
            private const string XML_ATT_DISPLAY = "dsp";
            private const string XML_ATT_USE_FOR_RANKING = "rk";
            private const string XML_ATT_CONDITIONNAL_FORMATTING = "cf";
            #endregion

            #region Variable declaration
            private Exception     m_MyLastException;
            #endregion


            #region IObjectCollectionTransformer Members

            public ICalculationCollection GetCollection(XmlNode node)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Wraps each kept calculation's element in an r root, in enumeration order and with no
            /// separators; an empty collection gives just the opening and closing root tags.
            /// </summary>
            public string GetXml(ICalculationCollection objects)
            {
                StringBuilder Builder = new StringBuilder();

                Builder.Append("<" + XML_NAME_ROOT + ">");
                IEnumerator<ICalculation> Enume = objects.GetEnumerator();

                // Each calculation is written by the single-object GetXml below, and its text is
                // appended as is.
                while (Enume.MoveNext())
                {
                    //Ne pas prendre les outputres
                    if (Enume.Current[eSubCalculationIndex.main].CalculationCode != 9)
                        Builder.Append(GetXml(Enume.Current));
                }

                Builder.Append("</" + XML_NAME_ROOT + ">");

                return Builder.ToString();
            }

            #endregion

            #region IObjectTransformer Members

            /// <summary>
            /// Ne pas utiliser cette fonction
            /// </summary>
            public ICalculation GetObject(XmlNode node)
            {
                throw new NotSupportedException();
            }


            /// <summary>
            /// Builds one self-closing c element. Booleans are written as 1 or 0 and enums as their
            /// integer value, so a selected calculation whose Display casts to 2 gives isC="1" and
            /// dsp="2". The cf attribute records only whether any conditional formats exist, not
            /// the formats themselves, and rk records only whether ranking is active.
            /// </summary>
            public string GetXml(ICalculation Object)
            {
                IXmlNode Node = new XmlParserNode();
                Node.Name = XML_NAME_ITEM;
                Node.Type = eXmlNodeType.Element;
                Node.IsSingleTag = true;

                Node.Attributes.Add(new XmlParserAttribute(XML_ATT_KEY, Object.UniqueIdentifier));
                Node.Attributes.Add(new XmlParserAttribute(XML_ATT_TYPE, ((int)Object.GetCalculationType()).ToString()));
                Node.Attributes.Add(new XmlParserAttribute(XML_ATT_NAME, Object.GetDisplayName()));
                Node.Attributes.Add(new XmlParserAttribute(XML_ATT_IS_CHECKED, Object.IsSelected ? "1": "0"));
                Node.Attributes.Add(new XmlParserAttribute(XML_ATT_DISPLAY, ((int)Object.Display).ToString()));
                Node.Attributes.Add(new XmlParserAttribute(XML_ATT_USE_FOR_RANKING, Object.RankingOptions.IsActivate ? "1" : "0"));
                Node.Attributes.Add(new XmlParserAttribute(XML_ATT_CONDITIONNAL_FORMATTING, Object.ConditionalFormattings.Count > 0 ? "1" : "0"));

                return Node.ToXml();
            }

            #endregion

            #region IExceptionnable Members

            public Exception LastException
            {
                get { return m_MyLastException; }
            }

            #endregion
        }




        /// <summary>
        /// Version 5.2 
        /// </summary>
        private class CalculationTransformerFrom52 : ICalculationTransformer
        {
            #region XMLNames
            /// <summary>
            /// XML_ATT_CONDITION_TYPE and XML_ATT_ADVANCED_OPTIONS_VALUE reuse the letters t and v,
            /// but they are read from cf and aO nodes, not from CALC.
            /// </summary>
            private const string XML_NAME_CALCULATION_LIST = "CList";
            private const string XML_NAME_CALCULATION = "CALC";
            private const string XML_NAME_LANGUAGE = "ILg";
            private const string XML_ATT_ID = "id";
            private const string XML_ATT_CAPTION = "c";
            private const string XML_ATT_IS_CHECKED = "isC";
            private const string XML_ATT_IS_CROSS_TAB = "isCTab";
            private const string XML_ATT_IS_TOTAL_ROW = "isCTR";
            private const string XML_ATT_IS_TOTAL_COL = "isCTC";
            private const string XML_ATT_IS_TOTAL_IMPLICIT = "isTImp";
            private const string XML_ATT_IS_HIDDEN = "hid";
            private const string XML_ATT_CALC_CROSS = "Ct1";
            private const string XML_ATT_LSWU_CROSS = "LSWU1";
            private const string XML_ATT_CALC_ROW = "Ct2";
            private const string XML_ATT_LSWU_ROW = "LSWU2";
            private const string XML_ATT_CALC_COL = "Ct3";
            private const string XML_ATT_LSWU_COL = "LSWU3";
            private const string XML_ATT_TYPE = "t";
            private const string XML_ATT_LANGUAGE_IDS = "lgIds";
            private const string XML_ATT_VERSION = "v";
            private const string XML_ATT_IS_CHART = "isChart";
            private const string XML_ATT_IS_RANKING = "isRank";
            private const string XML_ATT_RANKING_ORIENTATION = "rO";
            private const string XML_ATT_RANKING_SIGNIFICANT_DIGIT = "rSD";
            private const string XML_ATT_RANKING_ASCENDING = "rAsc";

            private const string XML_NAME_ADVANCED_OPTIONS_ROOT = "aOs";
            private const string XML_NAME_ADVANCED_OPTIONS = "aO";
            private const string XML_ATT_ADVANCED_OPTIONS_ID = "id";
            private const string XML_ATT_ADVANCED_OPTIONS_VALUE = "v";

            private const string XML_NAME_SCRIPT = "scr";

            private const string XML_NAME_CONDITIONAL_FORMATTING_ROOT = "cfs";
            private const string XML_NAME_CONDITIONAL_FORMATTING = "cf";
            private const string XML_ATT_CONDITION_TYPE = "t";
            private const string XML_ATT_EXTENT = "e";
            private const string XML_ATT_VALUE_A = "vA";
            private const string XML_ATT_VALUE_B = "vB";
            private const string XML_ATT_IS_BOLD = "isB";
            private const string XML_ATT_IS_ITALIC = "isI";
            private const string XML_ATT_IS_UNDERLINE = "isU";
            private const string XML_ATT_FONT_COLOR = "fC";
            private const string XML_ATT_BACK_COLOR = "bC"; 
            #endregion

            #region Variable declaration
            private Exception     m_MyLastException;
            /// <summary>
            /// Maps a calculation id, as read from the database, to its translation key. The
            /// constructor fills it once and GetObject reads it.
            /// </summary>
            private Hashtable     m_MyCaptions;
            #endregion

            #region Constructor
            /// <summary>
            /// Constructor
            /// </summary>
            public CalculationTransformerFrom52()
            {
                string SqlQuery;

                // Chargement des Captions
                m_MyCaptions = new Hashtable();


                // Pairs each calculation id with the translation key it is joined to. GROUP BY
                // removes repeated pairs, but an id joined to several keys still yields several
                // rows.
                SqlQuery = @"SELECT AV_Calculations.CalculationId, AV_Translation.TranslationKey
                                FROM AV_Calculations INNER JOIN AV_Translation ON AV_Calculations.TranslationKey = AV_Translation.TranslationKey
                                GROUP BY AV_Calculations.CalculationId, AV_Translation.TranslationKey;";

                Query SqlCmd = QueryFactory.GetQuery();
                IDataReader Reader = SqlCmd.GetReader(SqlQuery);

                while (Reader.Read())
                {
                    // Keeps the first key returned for an id; Hashtable.Add would throw on a
                    // second row for the same id.
                    if (!m_MyCaptions.ContainsKey(Reader["CalculationId"]))
                    {
                        m_MyCaptions.Add(Reader["CalculationId"], Reader["TranslationKey"]);
                    }
                }

                // The whole map is built here, before any parsing, so creating this transformer
                // needs database access.
                Reader.Close();
            }
            #endregion

            #region IObjectCollectionTransformer Members

            /// <summary>
            /// Returns null with LastException set when the root is not CList. Every child is
            /// passed to GetObject in document order and its result is added as is, so a child with
            /// another name adds a null entry and overwrites LastException. An empty CList gives an
            /// empty collection.
            /// </summary>
            public ICalculationCollection GetCollection(XmlNode node)
            {
                if (node.Name != XML_NAME_CALCULATION_LIST)
                {
                    m_MyLastException = new Exception("Incorrect node name");
                    return null;
                }

                ICalculationCollection Calculations = CalculationFactory.GetCollection();

                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    Calculations.Add(GetObject(node.ChildNodes[i]));
                }
                return Calculations;
            }

            public string GetXml(ICalculationCollection objects)
            {
                throw new NotSupportedException();
            }

            #endregion

            #region IObjectTransformer Members

            /// <summary>
            /// Starts from a fresh calculation and sets only what is present, so each missing
            /// attribute leaves the factory's default in place. When no name was stored, the main
            /// code is looked up in m_MyCaptions. For example, with c absent and Ct1="12", a map
            /// entry for 12 makes the name that translation key.
            /// </summary>
            public ICalculation GetObject(XmlNode node)
            {
                if (node.Name != XML_NAME_CALCULATION)
                {
                    m_MyLastException = new Exception("Incorrect node name");
                    return null;     
                }

                XmlAttributeCollection Attributes = node.Attributes;

                int id;

                if (Attributes[XML_ATT_ID] != null)
                    id = Converter.ToInt(Attributes[XML_ATT_ID].Value);

                ICalculation Calculation = CalculationFactory.GetCalculation();

                if (Attributes[XML_ATT_CAPTION] != null)
                    Calculation.Name = Attributes[XML_ATT_CAPTION].Value;

                // The three Ct and LSWU pairs fill the main, Row and Column sub-calculations. Ct
                // gives the integer calculation code, and LSWU is passed to FromKey to restore
                // that entry's properties.
                if (Attributes[XML_ATT_CALC_CROSS] != null)
                    Calculation[eSubCalculationIndex.main].CalculationCode = Converter.ToInt(Attributes[XML_ATT_CALC_CROSS].Value);

                if (Attributes[XML_ATT_LSWU_CROSS] != null)
                    Calculation[eSubCalculationIndex.main].Properties.FromKey(Attributes[XML_ATT_LSWU_CROSS].Value);

                if (Attributes[XML_ATT_CALC_ROW] != null)
                    Calculation[eSubCalculationIndex.Row].CalculationCode = Converter.ToInt(Attributes[XML_ATT_CALC_ROW].Value);

                if (Attributes[XML_ATT_LSWU_ROW] != null)
                    Calculation[eSubCalculationIndex.Row].Properties.FromKey(Attributes[XML_ATT_LSWU_ROW].Value);

                if (Attributes[XML_ATT_CALC_COL] != null)
                    Calculation[eSubCalculationIndex.Column].CalculationCode = Converter.ToInt(Attributes[XML_ATT_CALC_COL].Value);

                if (Attributes[XML_ATT_LSWU_COL] != null)
                    Calculation[eSubCalculationIndex.Column].Properties.FromKey(Attributes[XML_ATT_LSWU_COL].Value);

                if (Attributes[XML_ATT_IS_CHECKED] != null)
                    Calculation.IsSelected = Converter.ToBoolean(Attributes[XML_ATT_IS_CHECKED].Value);

                // isChart can only switch Display to TableAndChart; a false value leaves the
                // default display unchanged.
                if (Attributes[XML_ATT_IS_CHART] != null)
                {
                    if (Converter.ToBoolean(Attributes[XML_ATT_IS_CHART].Value))
                        Calculation.Display = eCalculationDisplayType.TableAndChart;
                }

                if (Attributes[XML_ATT_IS_CROSS_TAB] != null)
                    Calculation.IsCrossTab = Converter.ToBoolean(Attributes[XML_ATT_IS_CROSS_TAB].Value);

                if (Attributes[XML_ATT_IS_TOTAL_IMPLICIT] != null)
                    Calculation.IsTotalImplicit = Converter.ToBoolean(Attributes[XML_ATT_IS_TOTAL_IMPLICIT].Value);

                if (Attributes[XML_ATT_IS_TOTAL_ROW] != null)
                    Calculation.IsRow = Converter.ToBoolean(Attributes[XML_ATT_IS_TOTAL_ROW].Value);

                if (Attributes[XML_ATT_IS_TOTAL_COL] != null)
                    Calculation.IsColumn = Converter.ToBoolean(Attributes[XML_ATT_IS_TOTAL_COL].Value);

                if (Attributes[XML_ATT_IS_HIDDEN] != null)
                    Calculation.IsHidden = Converter.ToBoolean(Attributes[XML_ATT_IS_HIDDEN].Value);

                // Only the scr, cfs and aOs children are read and any others are ignored; if one
                // of them appears twice, the later one replaces the earlier.
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    if (node.ChildNodes[i].Name == XML_NAME_SCRIPT)
                    {
                        Calculation.Script = node.ChildNodes[i].InnerText;
                    }
                    else if (node.ChildNodes[i].Name == XML_NAME_CONDITIONAL_FORMATTING_ROOT)
                    {
                        Calculation.ConditionalFormattings = GetConditionalFormattingCollection(node.ChildNodes[i]);
                    }
                    else if (node.ChildNodes[i].Name == XML_NAME_ADVANCED_OPTIONS_ROOT)
                    {
                        Calculation.AdvancedOptions = GetAdvancedOptions(node.ChildNodes[i]);
                    }
                }

                // Teste si il faut mettre le champ de la calculation si vide
                if (Calculation.Name == string.Empty && m_MyCaptions != null && m_MyCaptions.ContainsKey(Calculation[eSubCalculationIndex.main].CalculationCode))
                    Calculation.Name = m_MyCaptions[Calculation[eSubCalculationIndex.main].CalculationCode].ToString();

                return Calculation;

            }
            
            /// <summary>
            /// Collects only the cf children of the cfs node, in order; an empty cfs gives an empty
            /// collection.
            /// </summary>
            private IConditionalFormattingCollection GetConditionalFormattingCollection(XmlNode Node)
            {
                IConditionalFormattingCollection FormattingCollection = CalculationFactory.GetConditionalFormattingCollection();

                for (int i = 0; i < Node.ChildNodes.Count; i++)
                {
                    if (Node.ChildNodes[i].Name == XML_NAME_CONDITIONAL_FORMATTING)
                    {
                        FormattingCollection.Add(GetConditionalFormatting(Node.ChildNodes[i]));
                    }
                }
                return FormattingCollection;
            }

            /// <summary>
            /// The integers in t and e are cast straight to the enums, and vA and vB are parsed as
            /// doubles. The colours are kept as the hexadecimal strings found in fC and bC.
            /// </summary>
            private IConditionalFormatting GetConditionalFormatting(XmlNode Node)
            {
                IConditionalFormatting Formatting = CalculationFactory.GetConditionalFormatting();

                XmlAttributeCollection Attributes = Node.Attributes;

                if (Attributes[XML_ATT_CONDITION_TYPE] != null)
                    Formatting.ConditionType = (eConditionalFormattingType)Converter.ToInt(Attributes[XML_ATT_CONDITION_TYPE].Value);

                if (Attributes[XML_ATT_EXTENT] != null)
                    Formatting.ExtentTo = (eConditionalFormattingExtentTo)Converter.ToInt(Attributes[XML_ATT_EXTENT].Value);

                if (Attributes[XML_ATT_VALUE_A] != null)
                    Formatting.ValueA = Converter.ToDouble(Attributes[XML_ATT_VALUE_A].Value);

                if (Attributes[XML_ATT_VALUE_B] != null)
                    Formatting.ValueB = Converter.ToDouble(Attributes[XML_ATT_VALUE_B].Value);

                // The style flags are set on the nested Formatting object, not on the conditional
                // formatting itself.
                if (Attributes[XML_ATT_IS_BOLD] != null)
                    Formatting.Formatting.isBold = Converter.ToBoolean(Attributes[XML_ATT_IS_BOLD].Value);

                if (Attributes[XML_ATT_IS_ITALIC] != null)
                    Formatting.Formatting.isItalic = Converter.ToBoolean(Attributes[XML_ATT_IS_ITALIC].Value);

                if (Attributes[XML_ATT_IS_UNDERLINE] != null)
                    Formatting.Formatting.isUnderline = Converter.ToBoolean(Attributes[XML_ATT_IS_UNDERLINE].Value);
                
                if (Attributes[XML_ATT_FONT_COLOR] != null)
                    Formatting.Formatting.HexaForeColor = Attributes[XML_ATT_FONT_COLOR].Value;

                if (Attributes[XML_ATT_BACK_COLOR] != null)
                    Formatting.Formatting.HexaBackColor = Attributes[XML_ATT_BACK_COLOR].Value;
                
                return Formatting;
            }


            /// <summary>
            /// Builds an id-to-value table from the aO children, skipping any entry that lacks id
            /// or v. When an id repeats, the first value is kept: two aO entries with id "3" and
            /// values "a" then "b" leave 3 mapped to "a". Keys and values stay strings.
            /// </summary>
            private Hashtable GetAdvancedOptions(XmlNode Node)
            {
                Hashtable Advances = new Hashtable();

                for (int i = 0; i < Node.ChildNodes.Count; i++)
                {
                    if (Node.ChildNodes[i].Name == XML_NAME_ADVANCED_OPTIONS)
                    {
                        XmlAttributeCollection Attributes = Node.ChildNodes[i].Attributes;

                        if (Attributes[XML_ATT_ADVANCED_OPTIONS_ID] != null && Attributes[XML_ATT_ADVANCED_OPTIONS_VALUE] != null)
                        {
                            string Key = Attributes[XML_ATT_ADVANCED_OPTIONS_ID].Value;
                            string Value = Attributes[XML_ATT_ADVANCED_OPTIONS_VALUE].Value;

                            if (!Advances.ContainsKey(Key))
                                Advances.Add(Key, Value);
                        }
                    }
                }

                return Advances;
            }


            #endregion

            #region IExceptionnable Members

            /// <summary>
            /// This transformer only reads, so writing a single calculation is refused.
            /// </summary>
            public string GetXml(ICalculation Object)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Holds the last node-name error from GetCollection or GetObject; a later successful
            /// call does not clear it.
            /// </summary>
            public Exception LastException
            {
                get { return m_MyLastException; }
            }

            #endregion 
        }
    }
}
