/*
 * Manages table styles kept as rows of the TabStyles table, each holding a LESS definition. A
 * private TabStyle type wraps one row, and the static factory methods build it from a blank row,
 * an id, a loaded row or a Style XML node. On load, UpdateDefinition appends any missing baseline
 * rules and raises the version, and saves when asked. GetCompiledDefinition renames legacy
 * classes, scopes the rules under RootClassName and compiles them with dotless, and Export zips
 * that output with sample pages. GetDefaultTabStyle caches a single default style in a static
 * field, and the collection loads shared styles and adds that default when none is flagged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using VelsaTix.DataAccessLayer.Schemas;
using VelsaTix.Exceptions;
using VelsaTix.Survey.UserData;
using VelsaTix.User;
using dotless.Core;
using dotless.Core.configuration;
using dotless.Core.Parser.Infrastructure;
using dotless.Core.Parser.Infrastructure.Nodes;
using dotless.Core.Parser.Tree;

namespace VelsaTix.Layout
{
    /// <summary>
    /// This is the only one to be implemented in controllers
    /// </summary>
    public static class TabStyleFactory
    {
        /// <summary>
        /// The type of object
        /// </summary>
        public const string ObjectType = "tabstyle";

        /// <summary>
        /// Name of the xml node of a style
        /// </summary>
        public const string XmlStyle = "Style";

        /// <summary>
        /// This define the Tab style as a CSS part
        /// </summary>
        #region Private class TabStyle

        private class TabStyle : DbObjectBase, ITabStyle
        {
            #region Xml Definition

            /// <summary>
            /// These attribute names are read by the XML constructor and written by ToXml, so a
            /// change to one side breaks the round trip.
            /// </summary>
            private const string XmlId = "ID";
            private const string XmlName = "name";
            private const string XmlVersion = "Version";

            #endregion

            #region Init

            //-------------------------------------------------------------

            public TabStyle(IContext context):
                base(context, Table.TabStyles)
            {
                PermissionKey = "tabStyles";
                Init();
                // A new blank style is stamped with version 301, so a later UpdateDefinition skips
                // the root-selector rewrite that it keeps for version 300.
                MyDbObject[Table.TabStyles.Version].Value = LastestVersion;
            }

            //-------------------------------------------------------------

            public TabStyle(IContext context, int tabStyleId) :
                base(context, Table.TabStyles)
            {
                PermissionKey = "tabStyles";
                Init(tabStyleId);
                // Loading by id migrates at once with save=true, so any appended baseline block is
                // written back to the row during construction.
                UpdateDefinition(true);
            }

            //-------------------------------------------------------------

            public TabStyle(IContext context, DbObjectComposite dbObject) :
                base(context, Table.TabStyles)
            {
                PermissionKey = "tabStyles";
                Init(dbObject);
                // Gives a row that is already read, as used by the collection and
                // GetDefaultTabStyle, the same migrate-and-save pass.
                UpdateDefinition(true);
            }

            //-------------------------------------------------------------

            /// <summary>
            /// Constructor based upon Stylesheet xml node
            /// </summary>
            public TabStyle(IContext context, XmlNode node, ePortfolioItemLoadingType loadingType) :
                base(context, Table.TabStyles)
            {
                PermissionKey = "tabStyles";
                Init();

                // A node with another name records the error through SetException rather than
                // throwing, and leaves the object as Init() set it.
                if (node.Name != XmlStyle)
                    SetException(new InvalidXmlDefinitionException(this));

                else
                {
                    XmlAttributeCollection attr = node.Attributes;

                    if (attr != null)
                    {
                        // Zero is the fallback passed to GetXmlValue, so a node with no ID
                        // attribute reaches the dynamic-reference branch below.
                        int id = Converter.GetXmlValue(0, attr[XmlId]);
                        // A zero id or an empty body means the node only points at a style, so id
                        // 1 (the same value as DefaultStyleId) is loaded instead of importing
                        // text.
                        if (id == 0 || node.InnerText.Length == 0)
                        { // This is a dynamic reference
                            loadingType = ePortfolioItemLoadingType.Dynamic;
                            id = 1;
                        }
                        Init(id);

                        // A nonzero Id after Init(id) means the stored row is used as is: the XML
                        // name, body and version are ignored, and only migration runs, with
                        // saving.
                        if (Id != 0)
                        {
                            UpdateDefinition(true);
                            return;
                        }

                        // From here the row is filled from the XML, and shouldForceSave records
                        // whether the imported content differs from what Init loaded.
                        bool shouldForceSave = false;

                        MyDbObject[Table.TabStyles.Id].Value = id;
                        MyDbObject[Table.TabStyles.Name].Value =
                            Converter.GetXmlValue(string.Empty, attr[XmlName]);

                        // The comparison is on raw text, so a difference only in whitespace or
                        // line endings still counts as a change.
                        if (MyDbObject[Table.TabStyles.Definition].ValueAsString != node.InnerText)
                        {
                            MyDbObject[Table.TabStyles.Definition].Value = node.InnerText;
                            shouldForceSave = true;
                        }

                        // Version defaults to 201 when the attribute is absent. That is below
                        // FirstVersionSupported (300), so the UpdateDefinition call below returns
                        // without migrating such an import.
                        MyDbObject[Table.TabStyles.Version].Value =
                            Converter.GetXmlValue(201, attr[XmlVersion]);

                        // A deleted stored item is treated like changed content, so its Id is
                        // cleared as well.
                        if (IsDeleted)
                            shouldForceSave = true;

                        if (shouldForceSave)
                        {
                            // Force creation of a new item in the dictionary as there is a different
                            MyDbObject[Table.TabStyles.Id].Value = 0;
                        }
                    }

                    // save=false keeps any migrated text in memory only, and the caller decides
                    // whether the imported style is saved.
                    UpdateDefinition(false);
                }
            }

            #endregion
            #region Properties
            /// <summary>
            /// Default creation.
            /// </summary>
            public bool IsDefault
            {
                // Reads the DefaultV6 column. GetDefaultTabStyle writes -1 there to mark a
                // default, and its query treats any nonzero value as default.
                get { return MyDbObject[Table.TabStyles.DefaultV6].ValueAsBool; }
            }

            /// <summary>
            /// The starting root className used for the CSS parsing
            /// </summary>
            public string RootClassName
            {
                // Scopes the compiled CSS and names the export folder, and Save fills it from Name
                // when it is empty.
                get { return MyDbObject[Table.TabStyles.RootClassname].ValueAsString; }
                set { MyDbObject[Table.TabStyles.RootClassname].Value = value; }
            }
            
            /// <summary>
            /// The style definition
            /// </summary>
            public string Definition
            {
                get { return MyDbObject[Table.TabStyles.Definition].ValueAsString; }
                set { MyDbObject[Table.TabStyles.Definition].Value = value; }
            }

            /// <summary>
            /// Style version
            /// </summary>
            public int Version
            {
                get { return MyDbObject[Table.TabStyles.Version].ValueAsInt; }
            }

            /// <summary>
            /// Translate the class of the tables into a html/css proper class
            /// </summary>
            /// <returns></returns>
            private string GetLessDefinition(bool forExport = false)
            {
                // Has two paths: a definition that already uses the root table selector only gets
                // its class adjusted, and an older bare-class definition is renamed, wrapped and
                // lowercased.
                string lessDefinition = Definition;

                // Ordinal search, so the root selector is recognised only in exactly this
                // lowercase form.
                if (lessDefinition.IndexOf("table.askiatable", StringComparison.Ordinal) != -1)
                {
                    if (forExport == false)
                    {
                        // The unescaped dot matches any character, and [.a-z]* takes the whole
                        // lowercase class chain after the root. With RootClassName "blue", the
                        // root plus ".red" becomes the root plus ".blue", and the root plus
                        // ".red2" becomes the root plus ".blue2", because the digit ends the
                        // match.
                        var rootTable = new Regex(@"(table.askiatable[.a-z]*)");
                        lessDefinition = rootTable.Replace(lessDefinition, "table.askiatable." + RootClassName);
                    }
                    // On export the definition keeps its own root chain, which GetStyleFileContent
                    // strips. This early return also skips the wrapper and lowercasing below.
                    return lessDefinition;
                }

                // Maps legacy class names (regex alternations) to current ones. Hashtable keys
                // enumerate in no set order, so each rewrite must hold no matter which others ran
                // first.
                Hashtable sors = new Hashtable()
                {
                    {@"(brdtable|btbl)","border-table"},
                    {@"(brdnonehorz|bnonex)","no-horiz-border"},
                    {@"(brdnonevert|bnoney)","no-vert-border"},
                    
                    {"(brdcalculationhorz|bcalcx)","border-calc-row"},
                    {"(brdcalculationvert|bcalcy)","border-calc-col"},
                    
                    {"(brdresponsehorz|brspx)","border-resp-row"},
                    {"(brdresponsevert|brspy)","border-resp-col"},
                    {"(brdedgevert|brspz)","border-resp-edge"},
                    
                    {"(brdquestionhorz|bqnx|bqnz)","border-quest-row"},
                    {"(brdquestionvert|bqny)","border-quest-col"},

                    {"(brdcaptionhorz|bcapx)","border-caption-row"},
                    {"(brdcaptionvert|bcapy)","border-caption-col"},

                    {"(brdinsidehorz|brdinsidehorzin|brdinsidehorzout|binx)","border-inside-row"},
                    {"(brdinsidevert|brdinsidevertin|brdinsidevertout|biny)","border-inside-col"},

                    {"(brdoutsidevert|brdoutsiderightvertin|brdoutsiderightvertout|bouty)","border-last-col"},
                    {"(brdoutsidehorz|brdoutsidebottomhorzin|brdoutsidebottomhorzout|boutx)","border-last-row"},

                    {"(title)","first-cell"},

                    {"(calculationcaptioninrow|calcx)","calc-row"},
                    {"(calculationcaptionincol|calcy)","calc-col"},

                    {"(questioncaptioninrow|qnx)","quest-row"},
                    {"(questioncaptionincol|qny)","quest-col"},
                    {"(questioncaptioninedge|qnz)","quest-edge"},

                    {"(responsecaptioninrow|rspx)","resp-row"},
                    {"(responsecaptionincol|rspy)","resp-col"},
                    {"(responsecaptioninedge|rspz)","resp-edge"},

                    {"(totalcaptioninrow|totx)","total-row"},
                    {"(totalcaptionincol|toty)","total-col"},
                    {"(totalcaptioninedge|totz)","total-edge"},
                    {"(totalcaptioninquestion|totq)","total-quest"},

                    {"(result|nbr)","number"},

                    {"(responseorderincol|rspordery)","resp-order-col"}
                };

                foreach (string regexSor in sors.Keys)
                {
                    // Only a class directly followed by optional whitespace and "{" matches, which
                    // is the last class of a selector. ".BTBL {" becomes ".border-table{" because
                    // case is ignored, but ".bqnx td {" is left unchanged.
                    string regexPattern = @"\." + regexSor + @"\s*{";
                    Regex r = new Regex(regexPattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
                    lessDefinition = r.Replace(lessDefinition, "." + sors[regexSor] + "{");
                }


                // Runs after renaming and reads the border from a single-declaration
                // ".border-table" rule. The lazy group stops at the first ";" followed by "}", so
                // ".border-table{border:1px solid red;}" gives "1px solid red", and any other
                // shape keeps the 3px default.
                Regex reg = new Regex(@"\.border-table\s*{border\s*:\s*(.*?);\s*}", RegexOptions.IgnoreCase);
                var matches = reg.Match(lessDefinition);
                var borderDef = "3px solid #000000";
                if (matches.Success)
                {
                    borderDef = matches.Groups[1].Value;
                }

                var additions = new StringBuilder();

                // Opens one LESS block around everything, so each legacy rule appended at the end
                // becomes a descendant of the root table. The export form leaves out RootClassName
                // so the file stands alone.
                if (forExport == false)
                {
                    additions.Append("table.askiatable." + RootClassName + "  {");
                }
                else
                {
                    additions.Append("table.askiatable {");
                }
                // The fixed defaults come before the user's rules, so a rule of equal specificity
                // in the definition wins over them.
                additions.Append("table-layout:fixed;");
                
                additions.Append("border:" + borderDef + ";");

                additions.Append("caption p {");
                {
                    additions.Append("padding:5px;");
                    additions.Append("font-weight:bold;");
                    additions.Append("text-align:left;");
                }
                additions.Append("}");

                additions.Append("td, th { padding:5px; }");

                additions.Append("col.table-column-title {");
                {
                    additions.Append("width:150px;");
                    additions.Append("min-width:80px;");
                    additions.Append("max-width:300px;");
                }
                additions.Append("}");

                additions.Append("col.table-column-value {");
                {
                    additions.Append("width:150px;");
                    additions.Append("min-width:80px;");
                    additions.Append("max-width:120px;");
                }
                additions.Append("}");

                // The definition sits inside the open root block, and the brace appended next
                // closes it.
                additions.Append(lessDefinition);
                
                additions.Append("}");
                
                // The whole output is lowercased, including colours, url() paths and quoted
                // strings inside the definition.
                return additions.ToString().ToLowerInvariant();
            }

            /// <summary>
            /// Retreive the definition parsed and cleaned
            /// </summary>
            /// <returns></returns>
            public string GetCompiledDefinition()
            {
                // The display form: it is scoped by RootClassName and minified, and ToJSON calls
                // it for verbose output.
                var parsedDefinition = GetLessDefinition();

                var config = new DotlessConfiguration { MinifyOutput = true };
                parsedDefinition = Less.Parse(parsedDefinition, config);


                return parsedDefinition;
            }

            /// <summary>
            /// Export the item channel into a zip file
            /// </summary>
            /// <param name="format"></param>
            /// <param name="outputStream">Output file Stream</param>
            public void Export(eTabStyleFormat format, Stream outputStream)
            {
                // Each failure is reported through SetException and the method returns, so the
                // caller must check the object's exception state rather than catch.
                if (outputStream == null)
                {
                    SetException(new NullOutputStreamForExportException(this));
                    return;
                }

                // The resources are checked in order: index page, selectors page, style file, then
                // less.js for LESS. The first one missing flushes and closes the stream and stops,
                // so no zip entry is written.
                var indexFileContent = GetIndexFileContent(format);
                if (String.IsNullOrEmpty(indexFileContent))
                {
                    SetException(new ResourceNotFoundForExportException(this, "TabStyleIndex"));
                    outputStream.Flush();
                    outputStream.Close();
                    return;
                }


                var selectorsFileContent = ResourcesManagerUtil.GetFileContent("TabStyleSelectors");
                if (String.IsNullOrEmpty(selectorsFileContent))
                {
                    SetException(new ResourceNotFoundForExportException(this, "TabStyleSelectors"));
                    outputStream.Flush();
                    outputStream.Close();
                    return;
                }


                var styleFileContent = GetStyleFileContent(format);
                if (String.IsNullOrEmpty(styleFileContent))
                {
                    SetException(new EmptyDefinitionException(this));
                    outputStream.Flush();
                    outputStream.Close();
                    return;
                }

                // Less gives a .less file, and every other format gives a .css file.
                var extension = format == eTabStyleFormat.Less ? ".less" : ".css";
                string lessFileContent = String.Empty;
                if (format == eTabStyleFormat.Less)
                {
                    lessFileContent = ResourcesManagerUtil.GetFileContent("less");
                    if (String.IsNullOrEmpty(lessFileContent))
                    {
                        SetException(new ResourceNotFoundForExportException(this, "less"));
                        outputStream.Flush();
                        outputStream.Close();
                        return;
                    }
                }

                // Entries go under a folder named after RootClassName. For "blue" the zip holds
                // blue/index.html, blue/selectors.html and blue/blue.css, or blue/blue.less plus
                // blue/less.js.
                var zip = new ZipperMemoryWriter(outputStream);

                zip.WriteFile(RootClassName + "/index.html", indexFileContent, Encoding.UTF8);
                zip.WriteFile(RootClassName + "/selectors.html", selectorsFileContent, Encoding.UTF8);
                zip.WriteFile(RootClassName + "/" + RootClassName + extension, styleFileContent, Encoding.UTF8);
                if (format == eTabStyleFormat.Less)
                {
                    zip.WriteFile(RootClassName + "/less.js", lessFileContent, Encoding.UTF8);
                }

                // A true result from Close returns at once. Otherwise the output stream is closed
                // here and any error from closing is ignored.
                if (zip.Close())
                    return;

                try
                {
                    outputStream.Close();
                }
                catch
                {
                }
            }

            /// <summary>
            /// Retreives the style example index.html
            /// </summary>
            /// <param name="format"></param>
            /// <returns></returns>
            private string GetIndexFileContent(eTabStyleFormat format)
            {
                // A null or empty template is returned unchanged, so Export reports the
                // TabStyleIndex resource as missing.
                string indexFileContent = ResourcesManagerUtil.GetFileContent("TabStyleIndex");

                if (string.IsNullOrEmpty(indexFileContent))
                {
                    return indexFileContent;
                }

                // The sample page template uses the "#tabstylename#" placeholder for the style
                // name and the "<syvonix:header/>" tag for the style links.
                indexFileContent = indexFileContent.Replace(@"#tabstylename#", Name);

                // CSS links the compiled sheet directly. LESS declares the global less options
                // object before loading less.js, because the script reads those options when it
                // starts.
                string styleLinks;
                if (format == eTabStyleFormat.CSS)
                {
                    styleLinks = @"<link rel=""stylesheet"" href=""" + RootClassName + @".css"" />";
                }
                else
                {
                    styleLinks =
                        "<script type=\"text/javascript\">\r\n" +
                        "\t\tless = {\r\n" +
                        "\t\t\tenv\t:'development',\r\n" +
                        "\t\t\tasync\t:false,\r\n" +
                        "\t\t\tfileAsynch\t:false,\r\n" +
                        "\t\t\trelativeUrls\t:false\r\n" +
                        "\t\t};\r\n" +
                        "\t</script>\r\n";
                    styleLinks +=
                        "\t<link rel=\"stylesheet/less\" href=\"" + RootClassName + ".less\" />\r\n" +
                        "\t<script type=\"text/javascript\" src=\"less.js\"></script>";
                }

                // Replace swaps every occurrence of the header tag, not only the first.
                indexFileContent = indexFileContent.Replace(@"<syvonix:header/>", styleLinks);

                return indexFileContent;
            }

            /// <summary>
            /// Retreives the style file content
            /// </summary>
            /// <param name="format"></param>
            /// <returns></returns>
            private string GetStyleFileContent(eTabStyleFormat format)
            {
                // Export form: no RootClassName is involved, so the result is either the stored
                // definition or a plain root wrapper.
                var styleFileContent = GetLessDefinition(true);

                // Cuts any class chain after the root selector, so the root plus ".blue td"
                // becomes the root plus " td" and the exported file works without the app's root
                // class.
                var rootTable = new Regex(@"(table.askiatable[.a-z]*)");
                styleFileContent = rootTable.Replace(styleFileContent, "table.askiatable");

                if (format == eTabStyleFormat.Less)
                {
                    return styleFileContent;
                }

                // CSS export is compiled unminified so the file stays readable, unlike
                // GetCompiledDefinition.
                var config = new DotlessConfiguration { MinifyOutput = false };
                return Less.Parse(styleFileContent, config);
            }

            /// <summary>
            /// Retreives the CSS Selector(s) used
            /// </summary>
            /// <returns></returns>
            private IList<string> GetCSSSelectors()
            {
                string parsedDefinition;

                try
                {
                    // Compiles the raw Definition, not GetLessDefinition, so legacy classes are
                    // not renamed and no wrapper is added. LESS nesting is flattened, so "table.x
                    // { td { color:red } }" gives the selector "table.x td".
                    var parser = new dotless.Core.Parser.Parser();
                    var node = parser.Parse(Definition, null);

                    var env = new Env { Compress = true };
                    parsedDefinition = node.ToCSS(env);
                }
                catch (Exception ex)
                {
                    // Parse errors are recorded and null is returned, and CanSave treats null as a
                    // refusal.
                    SetException(ex);
                    return null;
                }

                if (string.IsNullOrEmpty(parsedDefinition))
                {
                    SetException(new InvalidDefinitionException(this, "Could not parse the table style definition"));
                    return null;
                }

                var selectors = new List<string>();
                // Definition, for old version, can contains multiple rules
                var rules = parsedDefinition.Split('}');

                // Splitting on "}" and then "{" keeps only pieces with exactly one "{". A nested
                // block such as "@media x{a{b:c}}" splits into three parts and is skipped.
                foreach (var selector in rules
                    .Where(rule => rule.Length != 0)
                    .Select(rule => rule.Split('{'))
                    .Where(ruleDef => ruleDef.Length == 2)
                    .Select(ruleDef => ruleDef[0].Split(','))
                            )
                {
                    // A selector list yields one entry per selector, trimmed, with empty ones
                    // dropped, so "a , b{...}" adds "a" and "b".
                    selectors.AddRange(
                        selector
                            .Select(t => t.Trim())
                            .Where(selector1 => selector1.Length != 0)
                    );
                }
                return selectors;
            }

            /// <summary>
            /// Retreives the CSS rule(s) used
            /// </summary>
            /// <returns></returns>
            private IList<CSSRuleItem> GetCSSRules()
            {
                string parsedDefinition;

                try
                {
                    // Same compile and split as GetCSSSelectors, but it keeps the declarations,
                    // one item per selector.
                    var parser = new dotless.Core.Parser.Parser();
                    var node = parser.Parse(Definition, null);

                    var env = new Env { Compress = true };
                    parsedDefinition = node.ToCSS(env);
                }
                catch (Exception ex)
                {
                    SetException(ex);
                    return null;
                }

                if (string.IsNullOrEmpty(parsedDefinition))
                {
                    SetException(new InvalidDefinitionException(this, "Could not parse the table style definition"));
                    return null;
                }

                var rules = new List<CSSRuleItem>();
                // Definition, for old version, can contains multiple rules
                var parsedRules = parsedDefinition.Split('}');

                foreach (var parsedRule in parsedRules)
                {
                    if (parsedRule.Length == 0)
                        continue;

                    var ruleDef = parsedRule.Split('{');
                    if (ruleDef.Length != 2) continue;

                    var selectors = ruleDef[0].Split(',');
                    // "table.x td,table.x th{color:red}" yields two items that share the
                    // Definition "color:red".
                    var definition = ruleDef[1].Trim();
                    rules.AddRange(
                        selectors
                            .Where(selector => selector.Trim().Length != 0)
                            .Select(selector => new CSSRuleItem
                                {
                                    Definition = definition,
                                    Selector = selector.Trim()
                                })
                            );
                }

                return rules;
            }

            /// <summary>
            /// Pairs one compiled selector with the declaration text of its rule.
            /// </summary>
            private struct CSSRuleItem
            {
                #region Public properties
                public string Selector { get; set; }
                public string Definition { get; set; }
                #endregion
            }

            /// <summary>
            /// Retreives the rule(s) matching the given selector
            /// </summary>
            /// <returns></returns>
            private IList<CSSRuleItem> FilterRules(IList<CSSRuleItem> rules, string selector)
            {
                // Exact, case-sensitive comparison with the compressed selector text, so the
                // caller must pass the spacing that dotless produces.
                return rules.Where(rule => rule.Selector == selector).ToList();
            }

            /// <summary>
            /// Update the definition if required(v3 <= version < latest)
            /// </summary>
            /// <param name="save"></param>
            private void UpdateDefinition(bool save = true)
            {
                // Rows below version 300 are left as they are. With LastestVersion at 301, only
                // version 300 gets the root-chain rewrite below.
                if (Version < FirstVersionSupported)
                    return; // Nothing to do - it's probably a non customized item

                var lessDefinition = Definition;
                var sbAppendDefinition = new StringBuilder();

                if (Version < LastestVersion)
                {
                    // Strips the class chain after the root selector, so the root plus ".blue td"
                    // becomes the root plus " td".
                    var rootTable = new Regex(@"(table.askiatable[.a-z]*)");
                    lessDefinition = rootTable.Replace(lessDefinition, "table.askiatable");
                }

                // Each check below appends a self-contained root-scoped block only when its
                // feature is missing, and leaves the user's existing rules untouched.
                var regexResetCollapse = new Regex("border[-]collapse\\s*:\\s*collapse\\s*;", RegexOptions.IgnoreCase);
                if (!regexResetCollapse.IsMatch(lessDefinition))
                {
                    sbAppendDefinition.AppendLine("table.askiatable {");
                    sbAppendDefinition.AppendLine("  /* Fix: Reset the border-collapse */");
                    sbAppendDefinition.AppendLine("  border-collapse:collapse;");
                    sbAppendDefinition.AppendLine("}");
                    sbAppendDefinition.AppendLine("");
                }

                var regexTextDecorationInherit = new Regex("text[-]decoration\\s*:\\s*inherit\\s*;", RegexOptions.IgnoreCase);
                if (!regexTextDecorationInherit.IsMatch(lessDefinition))
                {
                    sbAppendDefinition.AppendLine("table.askiatable {");
                    sbAppendDefinition.AppendLine("  /* Fix: Inherits the underline decoration on inner cell's span */");
                    sbAppendDefinition.AppendLine("  td span, th span {");
                    sbAppendDefinition.AppendLine("    text-decoration:inherit;");
                    sbAppendDefinition.AppendLine("  }");
                    sbAppendDefinition.AppendLine("}");
                    sbAppendDefinition.AppendLine("");
                }

                // GetCSSRules reads the Definition property, not lessDefinition, so the selectors
                // checked below are those before the root-chain rewrite.
                var rules = GetCSSRules();

                if (FilterRules(rules, "table.askiatable col.table-rawdata-index").Count == 0)
                {
                    sbAppendDefinition.AppendLine("table.askiatable {");
                    sbAppendDefinition.AppendLine("  /* Add raw-data management */");
                    sbAppendDefinition.AppendLine("  col.table-rawdata-index {");
                    sbAppendDefinition.AppendLine("    min-width:50px;");
                    sbAppendDefinition.AppendLine("    max-width:120px;");
                    sbAppendDefinition.AppendLine("  }");
                    sbAppendDefinition.AppendLine("}");
                }

                if (FilterRules(rules, "table.askiatable col.table-rawdata-value").Count == 0)
                {
                    sbAppendDefinition.AppendLine("table.askiatable {");
                    sbAppendDefinition.AppendLine("  col.table-rawdata-value {");
                    sbAppendDefinition.AppendLine("    min-width:120px;");
                    sbAppendDefinition.AppendLine("    max-width:450px;");
                    sbAppendDefinition.AppendLine("  }");
                    sbAppendDefinition.AppendLine("}");
                }

                if (FilterRules(rules, "table.askiatable .text").Count == 0)
                {
                    sbAppendDefinition.AppendLine("table.askiatable {");
                    sbAppendDefinition.AppendLine("  .text {");
                    sbAppendDefinition.AppendLine("    color : #000000;");
                    sbAppendDefinition.AppendLine("    text-align : left;");
                    sbAppendDefinition.AppendLine("  }");
                    sbAppendDefinition.AppendLine("}");
                }

                // The new .resp-order-row block copies the declarations of every .resp-row rule,
                // so ordered rows start out styled like response rows. With no .resp-row rule, the
                // block is empty.
                if (FilterRules(rules, "table.askiatable .resp-order-row").Count == 0)
                {
                    var respRows = FilterRules(rules, "table.askiatable .resp-row");
                    sbAppendDefinition.AppendLine("table.askiatable {");
                    sbAppendDefinition.AppendLine("  .resp-order-row {");
                    foreach (var rule in respRows)
                    {
                        sbAppendDefinition.AppendLine(rule.Definition);
                    }
                    sbAppendDefinition.AppendLine("  }");
                    sbAppendDefinition.AppendLine("}");
                }

                if (FilterRules(rules, "table.askiatable .footnote-cell").Count == 0)
                {
                    sbAppendDefinition.AppendLine("table.askiatable {");
                    sbAppendDefinition.AppendLine("  .footnote-cell {");
                    sbAppendDefinition.AppendLine("     font-size : .8em;");
                    sbAppendDefinition.AppendLine("     color : #888;");
                    sbAppendDefinition.AppendLine("     text-align : left;");
                    sbAppendDefinition.AppendLine(" }");
                    sbAppendDefinition.AppendLine("}");
                }

                // Only appended blocks cause an update. The definition and version 301 are then
                // set together, and written only when save is true.
                if (sbAppendDefinition.Length > 0)
                {// Need to update
                    lessDefinition += sbAppendDefinition.ToString();

                    Definition = lessDefinition;
                    MyDbObject[Table.TabStyles.Version].Value = LastestVersion;

                    if (save)
                    {
                        Save();
                    }
                }
            }

            /// <summary>
            /// Retreives the root classname based upon the Style name
            /// </summary>
            /// <returns></returns>
            private string GetRootClassName()
            {
                // Keeps only ASCII letters, digits, "_" and "-" from Name and then lowercases, so
                // "Blue Style #2" gives "bluestyle2" and a name with none of them gives an empty
                // string.
                var rootClassName = string.Empty;
                var cleanName = new Regex("([a-zA-Z0-9_-])");
                var matches = cleanName.Matches(Name);
                rootClassName = matches.Cast<Match>().SelectMany(m => m.Captures.Cast<Capture>()).
                    Aggregate(rootClassName, (current, c) => current + c.Value);
                return rootClassName.ToLower().Trim();
            }
            #endregion

            #region Base override

            /// <summary>
            /// Checks run in order: sharing edit right, non-empty definition, then selector
            /// prefixes, and only then base.CanSave.
            /// </summary>
            protected override bool CanSave()
            {
                // Check if we can edit this object
                if (!CanEditSharingItem())
                    return false;

                if (string.IsNullOrEmpty(Definition))
                {
                    SetException(new CouldNotSaveException(this, "Empty definition"));
                    return false;
                }

                // v6.2+ - Verify CSS Selector[s]
                // they must start with table.askiatable
                var cssSelectors = GetCSSSelectors();
                if (cssSelectors == null)
                    return false;

                var invalidSelectors = new StringBuilder();
                // A case-sensitive prefix test on each compiled selector. The raw Definition is
                // checked, so a definition in the older bare-class form such as ".btbl{...}" is
                // refused here.
                foreach (var selector in cssSelectors.Where(selector => !selector.StartsWith("table.askiatable", false, CultureInfo.InvariantCulture)))
                {
                    if (invalidSelectors.Length > 0)
                        invalidSelectors.Append(", ");
                    invalidSelectors.Append(selector);
                }

                if (invalidSelectors.Length > 0)
                {
                    SetException(new InvalidDefinitionException(this, "Invalid CSS selector(s) was found. All selectors must start with \"table.askiatable\""));
                    return false;
                }

                return base.CanSave();
            }

            /// <summary>
            /// RootClassName is filled only while it is empty, so renaming a style later leaves its
            /// root class and export folder name as they were.
            /// </summary>
            public override bool Save()
            {
                if (RootClassName == string.Empty)
                {
                    RootClassName = GetRootClassName();
                }

                return base.Save();
            }

            //------------------------------------------------------------------------

            protected override bool CanDelete()
            {
                // Check if we can delete this object
                if (!CanDeleteSharingItem())
                    return false;

                // Either the id shared with DefaultStyleId or a set DefaultV6 flag is enough to
                // refuse deletion.
                if (Id == DefaultStyleId || IsDefault)
                {
                    SetException(new CouldNotDeleteDefaultItemException(this));
                    return false;
                }

                return true;
            }

            #endregion

            #region Imp IXmlTransformable

            /// <summary>
            /// Mirrors the XML constructor. Version is written so a re-import keeps it instead of
            /// falling back to 201, and the definition is HTML-encoded as element text.
            /// </summary>
            public string ToXml()
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("<" + XmlStyle);
                sb.Append(Converter.GetXmlAttribute(XmlId, Id));
                sb.Append(Converter.GetXmlAttribute(XmlName, Name));
                sb.Append(Converter.GetXmlAttribute(XmlVersion, Version));
                sb.Append(">");

                sb.Append(Converter.HTMLEncode(Definition));

                sb.Append("</" + XmlStyle + ">");
                return sb.ToString();
            }

            #endregion

            #region Implement IJSONTransformable

            /// <summary>
            /// isDefault is emitted only when true. Verbose output adds the root class and the
            /// compiled CSS, which runs a full LESS compile on each call.
            /// </summary>
            public string ToJSON(bool verbose)
            {
                JSONBuilder j = new JSONBuilder();
                j.OpenObject();

                j.Append("id", Id);
                j.Append(XmlName, Name);
                if (IsDefault)
                {
                    j.Append("isDefault", IsDefault);
                }
                if (verbose)
                {
                    j.Append("root", RootClassName);
                    j.Append("definition", GetCompiledDefinition());
                }
                j.Append("md5", GetMd5());

                j.Append("permission", GetPermission());
                j.Append("resharing", GetResharingPermission());

                j.CloseObject();
                return j.ToString();
            }

            public string ToJSON()
            {
                return ToJSON(false);
            }

            public IUserSharingCollection GetSharings()
            {
                return GetSharings(true);
            }

            public bool SaveSharing(IUserSharingBaseCollection collection)
            {
                return SaveSharing(collection, true);
            }

            public bool DeleteSharing(IUserSharingBaseCollection collection)
            {
                return DeleteSharing(collection, true);
            }
            #endregion
        }

        #endregion

        #region Factory
        /// <summary>
        /// DefaultStyleId is the fallback row when no default is found. Rows below
        /// FirstVersionSupported are skipped, and LastestVersion is the version that migration
        /// writes.
        /// </summary>
        private const int DefaultStyleId = 1;
        private const int FirstVersionSupported = 300;
        private const int LastestVersion = 301;
        /// <summary>
        /// Static cache shared by all callers and contexts. Once it is set, every later call
        /// returns this same instance, built under the context created in GetDefaultTabStyle.
        /// </summary>
        private static ITabStyle _defaultTabStyle;
        
        /// <summary>
        /// Create a new Instance of Tab style for the context given in parameter
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static ITabStyle GetTabStyle(IContext context)
        {
            // Returns a blank, unsaved style stamped with the latest version.
            return new TabStyle(context);
        }

        /// <summary>
        /// Create a new Instance of the default Tab style
        /// </summary>
        /// <returns></returns>
        public static ITabStyle GetDefaultTabStyle()
        {
            // First looks for a flagged, supported, non-deleted default. If there is none, it
            // promotes the lowest-id supported row with ApplyTo = 4.
            if (_defaultTabStyle != null)
                return _defaultTabStyle;

            // Items built here use a context for UserFactory.GetUser(null, 1), whatever the
            // caller's user is.
            IContext context = ContextFactory.CreateNewContext(
                    UserFactory.GetUser(null, 1), null);

            string query = @"SELECT * FROM " + Table.TabStyles.TableName +
                        @" WHERE " + Table.TabStyles.DefaultV6 + @"<> 0 AND " +
                        Table.TabStyles.Version + @">=" + FirstVersionSupported.ToString() + @" and isDeleted=0";
            var q = QueryFactory.GetQuery();
            IDataReader reader = q.GetReader(query);
            // A null reader falls back to loading id 1, and that result is not cached, so the next
            // call queries again.
            if (reader == null)
                return new TabStyle(context, DefaultStyleId);

            if (reader.Read())
            {
                _defaultTabStyle = GetTabStyle(context, new DbObjectComposite(context, Table.TabStyles, reader));    
            }
            reader.Close();

            // Check that the database to the correct default table style
            // If not we set the latest possible as default
            // This may happen when en entire survey is imported and the desired tab style is not found.
            if (_defaultTabStyle == null)
            {
                query = @"SELECT TOP 1 * " +
                    @" FROM " + Table.TabStyles.TableName +
                        @" WHERE " + Table.TabStyles.Version + " >=" + FirstVersionSupported.ToString() + " and isDeleted=0 and ApplyTo = 4" +
                    @" order by " + Table.TabStyles.Id + @";";

                reader = q.GetReader(query);

                if (reader == null)
                    return new TabStyle(context, DefaultStyleId);

                if (reader.Read())
                {
                    _defaultTabStyle = GetTabStyle(context, new DbObjectComposite(context, Table.TabStyles, reader));
                }
                reader.Close();

                // This should no happen!!!
                if (_defaultTabStyle == null)
                    return new TabStyle(context, DefaultStyleId);

                // Persists the flag on the chosen row, so the first query finds it on later calls
                // even after the process restarts.
                query = @"UPDATE " + Table.TabStyles.TableName + @" SET " + Table.TabStyles.DefaultV6 + @"=-1" +
                        @" WHERE " + Table.TabStyles.Id + @" = " + _defaultTabStyle.Id.ToString();
                q.Execute(query);
                // Reloads by id because the row read before the UPDATE still has DefaultV6 at 0,
                // so the cached instance would otherwise report IsDefault as false.
                _defaultTabStyle = new TabStyle(context, _defaultTabStyle.Id);
            }

            // The fallback load of id 1 is returned without being cached.
            return _defaultTabStyle ?? new TabStyle(context, DefaultStyleId);
        }

        /// <summary>
        /// Create a new Instance of Tab style for the context given in parameter
        /// </summary>
        /// <param name="context"></param>
        /// <param name="tabStyleId"></param>
        /// <returns></returns>
        public static ITabStyle GetTabStyle(IContext context, int tabStyleId)
        {
            return new TabStyle(context, tabStyleId);
        }

        /// <summary>
        /// Create a new Instance of Tab style for the context given in parameter
        /// </summary>
        /// <param name="context"></param>
        /// <param name="node">Xml node construction</param>
        /// <param name="loadingType"></param>
        /// <returns></returns>
        public static ITabStyle GetTabStyle(IContext context, XmlNode node, ePortfolioItemLoadingType loadingType)
        {
            return new TabStyle(context, node, loadingType);
        }

        // --------------------------------------------------------------------

        /// <summary>
        /// Create a new Instance of Tab style for the dbObject given in parameter
        /// </summary>
        /// <param name="context"></param>
        /// <param name="dbObject"></param>
        /// <returns></returns>
        public static ITabStyle GetTabStyle(IContext context, DbObjectComposite dbObject)
        {
            return new TabStyle(context, dbObject);
        }

        // --------------------------------------------------------------------

        #region Collection
        /// <summary>
        /// This implements the ITabStyleCollection interface
        /// </summary>
        private class TabStyleCollection : BasicListBase<ITabStyle>, ITabStyleCollection
        {
            /// <summary>
            /// Kept so each item built from the reader shares the caller's context.
            /// </summary>
            private readonly IContext _context;

            #region Init

            public TabStyleCollection(IContext context)
                : base()
            {
                this._context = context;

                // A null context or user leaves the collection empty, and no default is added
                // because InitCollection is skipped.
                if ((context == null) || (context.User == null))
                    return;

                string query = DbObjectCollectionBase.GetSharedSqlString(Table.TabStyles, context.User);
                InitCollection(query);
            }

            #endregion

            #region Local implementation

            private void InitCollection(string sqlQuery)
            {
                var q = QueryFactory.GetQuery();
                IDataReader reader = q.GetReader(sqlQuery);
                while (reader != null && reader.Read())
                {
                    // The direct (int) cast expects the Version column to come back as an integer,
                    // and rows below 300 are left out.
                    if ((int)reader[Table.TabStyles.Version] < FirstVersionSupported)
                        // This item is too old to be managed by this version of vista
                        continue;

                    Add(new TabStyle(_context, new DbObjectComposite(_context, Table.TabStyles, reader)));
                }
                if (reader != null)
                    reader.Close();

                // Prevent the tab style IsDefault item from being hide by security item rights
                // If the default item does not exist: add it
                bool defaultAlreadyExists = false;
                // Scans the loaded items so the default is not added a second time when the
                // sharing query already returned it.
                foreach (ITabStyle ts in this)
                {
                    if (ts.IsDefault)
                    {
                        defaultAlreadyExists = true;
                        break;
                    }
                }
                if (!defaultAlreadyExists)
                {
                    // GetDefaultTabStyle can return the unflagged fallback for id 1, so only a
                    // style whose IsDefault is true is appended.
                    ITabStyle defaultTabStyle = TabStyleFactory.GetDefaultTabStyle();
                    if (defaultTabStyle.IsDefault)
                        Add(defaultTabStyle);
                }
            }

            #endregion

            #region Implementation of ITabStyleCollection

            /// <summary>
            /// Get the JSON result
            /// </summary>
            /// <param name="verbose"></param>
            /// <returns></returns>
            public string ToJSON(bool verbose)
            {
                JSONBuilder j = new JSONBuilder();
                // Items are appended in collection order: loaded rows first, then any added
                // default.
                foreach (ITabStyle tabStyle in this)
                {
                    j.Append(tabStyle.ToJSON(verbose));
                }
                return j.ToString();
            }

            public string ToJSON()
            {
                return ToJSON(false);
            }

            #endregion

        }

        /// <summary>
        /// Get the collection of tabstyle
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static ITabStyleCollection GetCollection(IContext context)
        {
            // Builds a new collection and runs the sharing query on each call, with no caching,
            // unlike GetDefaultTabStyle.
            return new TabStyleCollection(context);
        }

        #endregion

        #endregion
    }
}
