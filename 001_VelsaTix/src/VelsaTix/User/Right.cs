/*
 * Loads a stored right record into named sections of right items and derives a JSON authorization
 * table from those items. The definition column holds XML; InitRightItems parses each child of the
 * root into a RightItemCollection keyed by element name, or builds a fixed default tree when the
 * column is empty. GetAuthorizationHash reads the Analyse and Administration items to build nested
 * Hashtables, UpdateAuthorizationHash fills in keys that newer layouts expect, and
 * UpdateAuthorization stores the result as JSON. On save, CanSave forces the two default rights'
 * items, writes the sections back as XML, refreshes authorizations and stamps the version. Delete
 * moves users of the right to the default user right before the base delete runs.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Xml;
using VelsaTix.DataAccessLayer;
using VelsaTix.DataAccessLayer.Schemas;
using VelsaTix.Exceptions;
using System.DirectoryServices;
using HashList = MelveZo.HashList;
using VelsaTix.Core;

namespace VelsaTix.User
{
    /// <summary>
    /// A right is an entity that manages the sections of right items, it will be the point of IO of the DB.
    /// </summary>
    public class Right : DbObjectBase
    {
        //The default technical rights
        const int DefaultRightAdminId = 1;
        /// <summary>
        /// Id 2 is the default user right, and id 1 above is the default admin right. Neither can
        /// be deleted. Users of a deleted right are moved to id 2, and CanSave forces fixed item
        /// values on both ids before every save.
        /// </summary>
        const int DefaultRightUserId = 2;

        /// <summary>
        /// ToXml writes a root element with attribute v set to "1.0". The three section names serve
        /// both as XML element names and as keys in the section list. InitRightItems does not check
        /// the root name or the version attribute when it reads a definition back.
        /// </summary>
        const string XmlNameRoot = "root";
        const string XmlAttVersion = "v";
        const string XmlCurrentVersion = "1.0";
        const string XmlNameAuthentication = "authentication";
        const string XmlNameAnalyse = "analyse";
        const string XmlNameAdministration = "administration"; 

        /// <summary>
        /// A hashtable that contains all the categories of rights.
        /// </summary>
        private readonly HashList _mArrRightSections = new HashList();

        /// <summary>
        /// The level of Rights allowed
        /// </summary>
        public enum Level
        {
            /// <summary>
            /// Only None is tested in this file. A permission in GetAuthorizationHash is granted
            /// only when the item is visible and its Level is not None, and CanSave forces All on
            /// the admin right and None on the user right's administration items.
            /// </summary>
            None = 0,
            User = 1,
            Group = 2,
            Company = 3,
            All = 4
        }


        /// <summary>
        /// A class to manage right for a user, appserver side
        /// </summary>
        /// <param name="context">A <see cref="IContext">context</see></param>
        public Right(IContext context)
            : base(context, Table.Rights)
        {
            // A new record gets no UpdateAuthorization call here, so its authorizations are first
            // computed when CanSave runs.
            Init();
            InitRightItems();
        }

        /// <summary>
        /// A class to manage right for a user, appserver side. 
        /// It initialises the object with an existing right (based on its id)
        /// </summary>
        /// <param name="context">A <see cref="IContext">context</see></param>
        /// <param name="rightId">The right id</param>
        public Right(IContext context, int rightId)
            : base(context, Table.Rights)
        {
            // Init must run first so that MyDbObject holds the stored row before InitRightItems
            // reads the definition. UpdateAuthorization reads the Analyse and Administration
            // sections, so it must come after InitRightItems. Loading therefore rewrites the
            // authorizations column in memory with the upgraded table.
            Init((int)rightId);
            InitRightItems();
            UpdateAuthorization();
        }

        /// <summary>
        /// A class to manage right for a user, appserver side. 
        /// It initialises the object with an existing right (based on its id)
        /// </summary>
        /// <param name="context">A <see cref="IContext">context</see></param>
        /// <param name="dbObject">The database container</param>
        public Right(IContext context, DbObjectComposite dbObject)
            : base(context, Table.Rights)
        {
            // This constructor uses the same order as the id constructor: load the record, parse
            // the sections, then refresh the authorizations, which depend on the parsed sections.
            Init((DbObjectComposite)dbObject);
            InitRightItems();
            UpdateAuthorization();
            
        }

        /// <summary>
        /// Uncompress the right definition, so the object can use it.
        /// </summary>
        private void InitRightItems()
        {
            // The list is cleared first so that assigning Definition again replaces the sections
            // instead of adding the new ones beside the old.
            _mArrRightSections.Clear();

            // An empty definition column means the record has never been saved with sections, so
            // the default tree is used instead of parsing.
            if (MyDbObject[Table.Rights.Definition].ValueAsString != string.Empty)
            {
                XmlDocument oXmlDoc = new XmlDocument();
                // LoadXml throws an XmlException on malformed text. Nothing here catches it, so a
                // bad stored definition makes the constructor or the Definition setter fail.
                oXmlDoc.LoadXml(MyDbObject[Table.Rights.Definition].ValueAsString);
                // Each direct child of the root becomes one section, added in document order. That
                // order is the index order ToXml later walks, so a save writes the sections back
                // in the order they were read.
                for (int i = 0; i < oXmlDoc.DocumentElement.ChildNodes.Count; i++)
                {
                    XmlNode oNod = oXmlDoc.DocumentElement.ChildNodes[i];
                    // The collection constructor turns every child node of the section element
                    // into a RightItem, so the XML nesting root > section > item is reproduced in
                    // memory.
                    _mArrRightSections.Add(
                               oNod.Name,
                               new RightItemCollection(oNod)
                        );
                }
            }
            else
            {
                // The default tree has three sections and all item names listed below.
                // GetAuthorizationHash looks up many of these names directly, so renaming a
                // default item here also changes what that method reads.
                InitDefaultRightItems();
            }
        }

        /// <summary>
        /// Inits all the possible right item with a default value
        /// </summary>
        private void InitDefaultRightItems()
        {
            //Authentication
            _mArrRightSections.Add(XmlNameAuthentication, new RightItemCollection());
            ((RightItemCollection)_mArrRightSections[XmlNameAuthentication]).Add(new RightItem("PasswordExpiration"));
            ((RightItemCollection)_mArrRightSections[XmlNameAuthentication]).Add(new RightItem("PasswordQuality"));
            ((RightItemCollection)_mArrRightSections[XmlNameAuthentication]).Add(new RightItem("DisableEulaOnActivation"));
            ((RightItemCollection)_mArrRightSections[XmlNameAuthentication]).Add(new RightItem("AutoReconnectSession"));

            //Analyse
            _mArrRightSections.Add(XmlNameAnalyse, new RightItemCollection());
            ((RightItemCollection)_mArrRightSections[XmlNameAnalyse]).Add(new RightItem("Analyse"));
            ((RightItemCollection)_mArrRightSections[XmlNameAnalyse]).Add(new RightItem("ProfileColumns"));
            ((RightItemCollection)_mArrRightSections[XmlNameAnalyse]).Add(new RightItem("ProfileEdges"));
            ((RightItemCollection)_mArrRightSections[XmlNameAnalyse]).Add(new RightItem("MyView"));
            ((RightItemCollection)_mArrRightSections[XmlNameAnalyse]).Add(new RightItem("Profiles"));
            ((RightItemCollection)_mArrRightSections[XmlNameAnalyse]).Add(new RightItem("CalculatedQuestion"));
            ((RightItemCollection)_mArrRightSections[XmlNameAnalyse]).Add(new RightItem("CalculatedResponse"));
            ((RightItemCollection)_mArrRightSections[XmlNameAnalyse]).Add(new RightItem("Search"));
            //Portfolio
            ((RightItemCollection)_mArrRightSections[XmlNameAnalyse]).Add(new RightItem("Portfolio"));
            ((RightItemCollection)_mArrRightSections[XmlNameAnalyse])["Portfolio"].Add(new RightItem("PortfolioLink"));
            //    End of Portfolio

            ((RightItemCollection)_mArrRightSections[XmlNameAnalyse]).Add(new RightItem("TabStyle"));
            ((RightItemCollection)_mArrRightSections[XmlNameAnalyse]).Add(new RightItem("SubPopulation"));

            ((RightItemCollection)_mArrRightSections[XmlNameAnalyse]).Add(new RightItem("Universe"));
            //EOT Universe
            ((RightItemCollection)_mArrRightSections[XmlNameAnalyse])["Universe"].Add(new RightItem("UniverseAllInterview"));
            ((RightItemCollection)_mArrRightSections[XmlNameAnalyse])["Universe"].Add(new RightItem("UniverseSelResponses"));
            ((RightItemCollection)_mArrRightSections[XmlNameAnalyse])["Universe"].Add(new RightItem("UniverseQuestionBase"));
            ((RightItemCollection)_mArrRightSections[XmlNameAnalyse])["Universe"].Add(new RightItem("UniverseAnsweringBase"));
            ((RightItemCollection)_mArrRightSections[XmlNameAnalyse])["Universe"].Add(new RightItem("UniverseSelSubPop"));
            ((RightItemCollection)_mArrRightSections[XmlNameAnalyse])["Universe"].Add(new RightItem("UniverseAnotherSubPop"));
            //End of Universe

            ((RightItemCollection)_mArrRightSections[XmlNameAnalyse]).Add(new RightItem("Weighting"));
            ((RightItemCollection)_mArrRightSections[XmlNameAnalyse]).Add(new RightItem("Level"));
            ((RightItemCollection)_mArrRightSections[XmlNameAnalyse]).Add(new RightItem("Waves"));
            
            ((RightItemCollection)_mArrRightSections[XmlNameAnalyse]).Add(new RightItem("Settings"));
            //EOT Setting
            ((RightItemCollection)_mArrRightSections[XmlNameAnalyse])["Settings"].Add(new RightItem("SettingsTotal"));
            ((RightItemCollection)_mArrRightSections[XmlNameAnalyse])["Settings"].Add(new RightItem("SettingsSorting"));
            ((RightItemCollection)_mArrRightSections[XmlNameAnalyse])["Settings"].Add(new RightItem("SettingsBreaks"));
            ((RightItemCollection)_mArrRightSections[XmlNameAnalyse])["Settings"].Add(new RightItem("SettingsSize"));
            ((RightItemCollection)_mArrRightSections[XmlNameAnalyse])["Settings"].Add(new RightItem("SettingsNumberFormat"));
            ((RightItemCollection)_mArrRightSections[XmlNameAnalyse])["Settings"].Add(new RightItem("SettingsHeaderFooter"));
            ((RightItemCollection)_mArrRightSections[XmlNameAnalyse])["Settings"].Add(new RightItem("SettingsExport"));
            ((RightItemCollection)_mArrRightSections[XmlNameAnalyse])["Settings"].Add(new RightItem("SettingsChart"));
            //End of Setting
            ((RightItemCollection)_mArrRightSections[XmlNameAnalyse]).Add(new RightItem("Chart"));

            ((RightItemCollection)_mArrRightSections[XmlNameAnalyse]).Add(new RightItem("CustomCalculations"));
            // custom calc
            ((RightItemCollection)_mArrRightSections[XmlNameAnalyse])["CustomCalculations"].Add(new RightItem("Ranking"));
            ((RightItemCollection)_mArrRightSections[XmlNameAnalyse])["CustomCalculations"].Add(new RightItem("ConditionalFormatting"));
            ((RightItemCollection)_mArrRightSections[XmlNameAnalyse])["CustomCalculations"].Add(new RightItem("CalcAdvancedOptions"));
            ((RightItemCollection)_mArrRightSections[XmlNameAnalyse])["CustomCalculations"].Add(new RightItem("CalcScript"));
            // end of custom

            ((RightItemCollection)_mArrRightSections[XmlNameAnalyse]).Add(new RightItem("ScheduledTasks"));
            ((RightItemCollection)_mArrRightSections[XmlNameAnalyse]).Add(new RightItem("OpenResponses"));
            //End of Analyse

            //Administration
            _mArrRightSections.Add(XmlNameAdministration,new RightItemCollection());
            ((RightItemCollection)_mArrRightSections[XmlNameAdministration]).Add(new RightItem("Administration"));
            ((RightItemCollection)_mArrRightSections[XmlNameAdministration]).Add(new RightItem("Users"));
 
            ((RightItemCollection)_mArrRightSections[XmlNameAdministration]).Add(new RightItem("SendEmail"));
            ((RightItemCollection)_mArrRightSections[XmlNameAdministration]).Add(new RightItem("IOUsersList"));
            ((RightItemCollection)_mArrRightSections[XmlNameAdministration]).Add(new RightItem("ConnectAsUser"));
            ((RightItemCollection)_mArrRightSections[XmlNameAdministration]).Add(new RightItem("SurveysOfGroup"));
            ((RightItemCollection)_mArrRightSections[XmlNameAdministration]).Add(new RightItem("Surveys"));
            ((RightItemCollection)_mArrRightSections[XmlNameAdministration]).Add(new RightItem("Report"));
            ((RightItemCollection)_mArrRightSections[XmlNameAdministration]).Add(new RightItem("Stats"));
            ((RightItemCollection)_mArrRightSections[XmlNameAdministration]).Add(new RightItem("EventViewer"));

            // Networks
            ((RightItemCollection)_mArrRightSections[XmlNameAdministration]).Add(new RightItem("Servers"));
            ((RightItemCollection)_mArrRightSections[XmlNameAdministration]).Add(new RightItem("Services"));
            ((RightItemCollection)_mArrRightSections[XmlNameAdministration]).Add(new RightItem("Sessions"));
            ((RightItemCollection)_mArrRightSections[XmlNameAdministration]).Add(new RightItem("Databases"));
            ((RightItemCollection)_mArrRightSections[XmlNameAdministration]).Add(new RightItem("StorageLnk"));
            //EOT Networks

            ((RightItemCollection)_mArrRightSections[XmlNameAdministration]).Add(new RightItem("Languages"));
            ((RightItemCollection)_mArrRightSections[XmlNameAdministration]).Add(new RightItem("Emails"));
            ((RightItemCollection)_mArrRightSections[XmlNameAdministration]).Add(new RightItem("AdminScheduledTasks"));
            ((RightItemCollection)_mArrRightSections[XmlNameAdministration]).Add(new RightItem("PlugIns"));
            ((RightItemCollection)_mArrRightSections[XmlNameAdministration]).Add(new RightItem("Licence"));
            ((RightItemCollection)_mArrRightSections[XmlNameAdministration]).Add(new RightItem("RecycleBin"));
            //End of administration
        }

        /// <summary>
        /// Returns the stored authorization JSON decoded into a Hashtable when the column is not
        /// empty. Only when it is empty does the method build a fresh table from the current item
        /// visibilities and levels. The built table has top-level booleans, a "properties" entry
        /// that is either false or a nested table, and a "permissions" table of integers.
        /// </summary>
        private Hashtable GetAuthorizationHash()
        {
            if (MyDbObject[Table.Rights.Authorizations].ValueAsString != String.Empty)
                return (Hashtable)JSON.JsonDecode(MyDbObject[Table.Rights.Authorizations].ValueAsString);
            
            // These four items are looked up once and reused in both the properties and the
            // permissions parts below. The sections must already be parsed.
            RightItem settings = Analyse["Settings"];
            RightItem calc = Analyse["CustomCalculations"];
            RightItem subPop = Analyse["SubPopulation"];
            RightItem universe = Analyse["Universe"];

            // Crosstab, rows and distribution are always true, and rawdata and iris are always
            // false. Columns and edges follow the visibility of the ProfileColumns and
            // ProfileEdges items.
            Hashtable ret = new Hashtable {
                    {"crosstab", true},
                    {"rawdata", false},
                    {"rows", true},
                    {"columns", Analyse["ProfileColumns"].Visible},
                    {"edges", Analyse["ProfileEdges"].Visible},
                    {"distribution", true},
                    {"iris", false}
                };

            // When Settings is hidden, "properties" is the plain value false instead of a table.
            // UpdateAuthorizationHash only upgrades properties that are tables, so this false is
            // kept as it is.
            if(!settings.Visible)
                ret.Add("properties", false);
            else {
                // Totals is true when either SettingsTotal or SettingsSorting is visible. For
                // example, with Total hidden, Sorting visible, ProfileColumns visible and
                // ProfileEdges hidden, the values are totals = true, cols = true and edges =
                // false.
                bool totals = (settings["SettingsTotal"].Visible ||settings["SettingsSorting"].Visible);
                bool cols = Analyse["ProfileColumns"].Visible && totals;
                bool edges = Analyse["ProfileEdges"].Visible && totals;
                // These general defaults match the list UpdateAuthorizationHash uses to fill
                // missing keys, so the two lists must be changed together.
                Hashtable general = new Hashtable() {
                        {"title", true},
                        {"topLeftCell", true},
                        {"footnote", true},
                        {"transposeTable", true},
                        {"transposeChart", true},
                        {"singlePage", true},
                        {"superpose", true},
                        {"cleanupScript", false}
					};
                
                // Each flag copies the visibility of the Analyse item of the same meaning. Levels
                // are not checked in this properties part.
                Hashtable table = new Hashtable() {
                        {"general", general},
                        {"subPopulations", subPop.Visible},
                        {"levels", Analyse["Level"].Visible},
                        {"weightings", Analyse["Weighting"].Visible},
                        {"waves", Analyse["Waves"].Visible},
                        {"tabStyles", Analyse["TabStyle"].Visible},
                        {"chartTemplates", Analyse["Chart"].Visible}
                    };

                // Universes is false when the Universe item is hidden. Otherwise the table takes
                // six flags from Universe's child items and sets five unfiltered or table-base
                // flags to false.
                if(!universe.Visible)
                    table.Add("universes", false);
                else {
                    Hashtable universes = new Hashtable() {
                        {"allInterviews", universe["UniverseAllInterview"].Visible},
                        {"selectedResponses", universe["UniverseSelResponses"].Visible},
                        {"questionBase", universe["UniverseQuestionBase"].Visible},
                        {"answeringBase", universe["UniverseAnsweringBase"].Visible},
                        {"selectedSubPopulation", universe["UniverseSelSubPop"].Visible},
                        {"otherSubPopulations", universe["UniverseAnotherSubPop"].Visible},
                        {"unfilteredSelectedResponses", false},
                        {"unfilteredQuestionBase", false},
                        {"unfilteredAnsweringBase", false},
                        {"questionTableBase", false},
                        {"allInterviewsTableBase", false}
                    };
                    table.Add("universes", universes);
                }

                // NumberFormatting comes from the SettingsNumberFormat child of Settings, not from
                // CustomCalculations. TotalRows and totalColumns are always true whenever
                // calculations are shown.
                if(!calc.Visible)
                    table.Add("calculations", false);
                else {
                    Hashtable calculations = new Hashtable() {
                        {"totalRows", true},
                        {"totalColumns", true},
                        {"numberFormatting", settings["SettingsNumberFormat"].Visible},
                        {"conditionalFormatting", calc["ConditionalFormatting"].Visible},
                        {"ranking", calc["Ranking"].Visible},
                        {"advancedOptions", calc["CalcAdvancedOptions"].Visible}
                    };
                    table.Add("calculations", calculations);
                }

                // Rows inside properties follows totals, while the top-level rows flag above is
                // always true.
                table.Add("rows", totals);
                table.Add("columns", cols);
                table.Add("edges", edges);
                table.Add("questions", true);
                table.Add("responses", true);
           
                ret.Add("properties", table);
            }
            
            // Permissions are integers, 0 or Full (2). Every entry here except activity uses the
            // same rule: the item must be visible and its Level must not be None.
            Hashtable permissions = new Hashtable();

            const int Full = 2;

            // For example, Settings visible with Level User gives 2, Settings visible with Level
            // None gives 0, and Settings hidden gives 0 whatever its Level is.
            int analyze = (settings.Visible && settings.Level != Right.Level.None) ? Full : 0;
            permissions.Add("xTabSettings", analyze);

            int subPopulations = (subPop.Visible && subPop.Level != Right.Level.None) ? Full : 0;
            permissions.Add("subPopulations", subPopulations);

            RightItem calculatedQuestion = Analyse["CalculatedQuestion"];
            int calculatedQuestions = (calculatedQuestion.Visible && calculatedQuestion.Level != Right.Level.None) ? Full : 0;
            permissions.Add("calculatedQuestions", calculatedQuestions);

            RightItem profiles = Analyse["Profiles"];
            int profilesItem = (profiles.Visible && profiles.Level != Right.Level.None) ? Full : 0;
            permissions.Add("profiles", profilesItem);

            RightItem portfolio = Analyse["Portfolio"];
            int portfolios = (portfolio.Visible && portfolio.Level != Right.Level.None) ? Full : 0;
            permissions.Add("portfolios", portfolios);

            RightItem tabStyle = Analyse["TabStyle"];
            int tabStyles = (tabStyle.Visible && tabStyle.Level != Right.Level.None) ? Full : 0;
            permissions.Add("tabStyles", tabStyles);

            RightItem chart = Analyse["Chart"];
            int chartTemplates = (chart.Visible && chart.Level != Right.Level.None) ? Full : 0;
            permissions.Add("chartTemplates", chartTemplates);
            
            // Activity needs both the Administration and Report items to be visible. Their Levels
            // are not consulted.
            int activity = 0;
            if (Administration["Administration"].Visible && Administration["Report"].Visible)
                activity = Full;
            permissions.Add("activity", activity);

            ret.Add("permissions", permissions);

            return ret;
        }
        
        /// <summary>
        /// Edits the given table in place so that it has every key newer layouts expect. It works
        /// the same whether the table was decoded from storage or just built. Missing keys get
        /// defaults or values derived from the current items, and existing values are kept. The two
        /// exceptions are rawdata, which V5 rights always get as false, and activity, which is
        /// capped at 2 for rights older than V6022.
        /// </summary>
        private void UpdateAuthorizationHash(Hashtable hash)
        {
            
            // Version is the value stored in the row. CanSave stamps the new version only after
            // this runs, so these rules always see the version the right had before the current
            // save.
            if (Version == RightVersion.V5)
            { // V5 does not support rawdata setting
                if(hash.ContainsKey("rawdata"))
                    hash["rawdata"] = false;
                else
                    hash.Add("rawdata", false);
            }
            
            // Add the dev tools right, disabled by default
            if(!hash.ContainsKey("devTools"))
                hash.Add("devTools", false);

            // missing distribution right
            if(!hash.ContainsKey("distribution"))
                hash.Add("distribution", true);

            // missing iris right
            if(!hash.ContainsKey("iris"))
                hash.Add("iris", false);


            // Properties is upgraded only when it is a table. The false written for hidden
            // Settings passes through unchanged.
            if(hash.ContainsKey("properties") && TypeUtil.IsHash(hash["properties"])){
                bool updated = false;
                Hashtable properties = (Hashtable)hash["properties"];
                if(properties.ContainsKey("general")){
                    // A stored general value of true is replaced by the full default table. A
                    // stored false stays a boolean, and the key checks below then skip it.
                    if(TypeUtil.IsBoolean(properties["general"])) {
                        bool visible = (bool)properties["general"];
                        if(visible){
                            Hashtable general = new Hashtable() {
                                {"title", true},
                                {"topLeftCell", true},
                                {"footnote", true},
                                {"transposeTable", true},
                                {"transposeChart", true},
                                {"singlePage", true},
                                {"superpose", true},
                                {"cleanupScript", false}
                            };
                            properties["general"] = general;
                            updated = true;
                        }
                    }

                    // Every missing general key is added with the same default used at creation.
                    // Keys already present, including ones set to other values, are left as they
                    // are.
                    if(TypeUtil.IsHash(properties["general"])){
                        Hashtable general = (Hashtable)properties["general"];
                        if(!general.ContainsKey("title")){
                            general.Add("title", true);
                            updated = true;
                        }
                        if(!general.ContainsKey("topLeftCell")){
                            general.Add("topLeftCell", true);
                            updated = true;
                        }
                        if(!general.ContainsKey("footnote")){
                            general.Add("footnote", true);
                            updated = true;
                        }
                        if(!general.ContainsKey("transposeTable")){
                            general.Add("transposeTable", true);
                            updated = true;
                        }
                        if(!general.ContainsKey("transposeChart")){
                            general.Add("transposeChart", true);
                            updated = true;
                        }
                        if(!general.ContainsKey("singlePage")){
                            general.Add("singlePage", true);
                            updated = true;
                        }
                        if(!general.ContainsKey("superpose")){
                            general.Add("superpose", true);
                            updated = true;
                        }
                        if(!general.ContainsKey("cleanupScript")){
                            general.Add("cleanupScript", false);
                            updated = true;
                        }
                        properties["general"] = general;
                    }
                }
                
                if(properties.ContainsKey("universes")){
                    // A stored universes value of true becomes an empty table. The block below
                    // then fills that table entirely from the current Universe child items, while
                    // a stored false is left unchanged.
                    if(TypeUtil.IsBoolean(properties["universes"])){
                        bool visible = (bool)properties["universes"];
                        if(visible){
                            properties["universes"] = new Hashtable();
                            updated = true;
                        }
                    }
                    if(TypeUtil.IsHash(properties["universes"])){
                        // Missing keys take the visibility of the matching Universe child in the
                        // current definition, and the remaining keys default to false. For
                        // example, stored {allInterviews: false} keeps false for allInterviews and
                        // gains the other ten keys.
                        RightItem universe = Analyse["Universe"];
                        Hashtable universes = (Hashtable)properties["universes"];

                        if(!universes.ContainsKey("allInterviews"))
                            universes.Add("allInterviews", universe["UniverseAllInterview"].Visible);

                        if(!universes.ContainsKey("selectedResponses"))
                            universes.Add("selectedResponses", universe["UniverseSelResponses"].Visible);

                        if(!universes.ContainsKey("questionBase"))
                            universes.Add("questionBase", universe["UniverseQuestionBase"].Visible);

                        if(!universes.ContainsKey("answeringBase"))
                            universes.Add("answeringBase", universe["UniverseAnsweringBase"].Visible);

                        if(!universes.ContainsKey("selectedSubPopulation"))
                            universes.Add("selectedSubPopulation", universe["UniverseSelSubPop"].Visible);

                        if(!universes.ContainsKey("otherSubPopulations"))
                            universes.Add("otherSubPopulations", universe["UniverseAnotherSubPop"].Visible);

                        if(!universes.ContainsKey("unfilteredSelectedResponses"))
                            universes.Add("unfilteredSelectedResponses", false);

                        if(!universes.ContainsKey("unfilteredQuestionBase"))
                            universes.Add("unfilteredQuestionBase", false);

                        if(!universes.ContainsKey("unfilteredAnsweringBase"))
                            universes.Add("unfilteredAnsweringBase", false);

                        if(!universes.ContainsKey("questionTableBase"))
                            universes.Add("questionTableBase", false);

                        if(!universes.ContainsKey("allInterviewsTableBase"))
                            universes.Add("allInterviewsTableBase", false);

                        properties["universes"] = universes;
                    }
                }

                // This only applies when edges is a table, which can come only from stored JSON
                // because GetAuthorizationHash writes a boolean. A missing breakTableOnResponses
                // copies the breakTable value.
                if(properties.ContainsKey("edges") && TypeUtil.IsHash(properties["edges"])){
                    Hashtable edges = (Hashtable)properties["edges"];
                    if(edges.ContainsKey("breakTable") && !edges.ContainsKey("breakTableOnResponses")){
                        edges.Add("breakTableOnResponses", edges["breakTable"]);
                        updated = true;
                        properties["edges"] = edges;
                    }
                }
                
                if(updated)
                    hash["properties"] = properties;
            }

            bool permUpdated = false;
            // The code expects "permissions" to be a Hashtable. GetAuthorizationHash always adds
            // one, so stored JSON must contain one as well.
            Hashtable permissions = (Hashtable)hash["permissions"];
            // Resources and portfolioLinks default to the portfolios value. Convert.ToInt32 turns
            // a missing (null) portfolios entry into 0, so portfolios = 2 gives 2 for both and no
            // portfolios entry gives 0.
            if(!permissions.ContainsKey("resources")) {
                permissions.Add("resources", Convert.ToInt32(permissions["portfolios"]));
                permUpdated = true;
            }
            if(!permissions.ContainsKey("portfolioLinks")) {
                permissions.Add("portfolioLinks", Convert.ToInt32(permissions["portfolios"]));
                permUpdated = true;
            }
            // A missing activity entry is computed as in GetAuthorizationHash. A present value on
            // a right older than V6022 is capped, so a stored 3 becomes 2 there but stays 3 on
            // V6022 or later.
            if(!permissions.ContainsKey("activity")) {
                int activity = 0;
                if (Administration["Administration"].Visible && Administration["Report"].Visible)
                    activity = 2;
                permissions.Add("activity", activity);
                permUpdated = true;
            } else if(Version < RightVersion.V6022) {
                // the activity right of a right older than V6 is capped to 2
                if(Convert.ToInt32(permissions["activity"]) > 2) {
                    permissions["activity"] = 2;
                    permUpdated = true;
                }
            }
            if(permUpdated)
                hash["permissions"] = permissions;
        }
        
        /// <summary>
        /// Decodes or builds the table, upgrades it, and writes it back as JSON to the
        /// authorizations column in memory. Once that column holds JSON it is decoded instead of
        /// rebuilt, so later item edits only reach keys the upgrade step adds. Setting
        /// Authorizations to an empty string forces a full rebuild from the items.
        /// </summary>
        private void UpdateAuthorization()
        {
            Hashtable hash = GetAuthorizationHash();
            UpdateAuthorizationHash(hash);

            MyDbObject[Table.Rights.Authorizations].Value = JSON.JsonEncode(hash);
            
        }

        /// <summary>
        /// A description of the right
        /// </summary>
        public string Description
        {
            get { return MyDbObject[Table.Rights.Description].ValueAsString; }
            set { MyDbObject[Table.Rights.Description].Value = value; }
        }

        /// <summary>
        /// The definition of the right
        /// </summary>
        public string Definition
        {
            get 
            { 
                return MyDbObject[Table.Rights.Definition].ValueAsString; 
            }
            set 
            {
                // The value is stored before parsing. Invalid XML therefore leaves the new text in
                // the column while the parse throws, and an empty string rebuilds the default
                // tree. Assigning a definition discards all in-memory section edits.
                MyDbObject[Table.Rights.Definition].Value = value; 
                // Authorizations is not recomputed here. It is refreshed on the next save, or on
                // the next load.
                InitRightItems();
            }
        }

        /// <summary>
        /// The general Authorizations
        /// </summary>
        public string Authorizations
        {
            get
            {
                return MyDbObject[Table.Rights.Authorizations].ValueAsString;
            }
            set
            {
                // The raw string is stored without parsing. It is decoded the next time
                // UpdateAuthorization runs, for example during CanSave.
                MyDbObject[Table.Rights.Authorizations].Value = value;
            }
        }

        /// <summary>
        /// The definition version of the rigth
        /// </summary>
        public RightVersion Version
        {
            get
            { 
                // The stored integer is cast straight to RightVersion. C# allows any integer in an
                // enum cast, so unknown numbers pass through and only compare by value in the
                // version checks.
                return (RightVersion)MyDbObject[Table.Rights.Version].ValueAsInt; 
            }
            set 
            { 
                // CanSave overwrites this value with V6039 on every save.
                MyDbObject[Table.Rights.Version].Value = (int) value; 
            }
        }

        /// <summary>
        /// The section Authentication
        /// </summary>
        public RightItemCollection Authentication
        {
            // The section getters index the list directly by the fixed XML names. The setters
            // replace the whole collection stored under that name.
            get { return (RightItemCollection)_mArrRightSections[XmlNameAuthentication]; }
            set { _mArrRightSections[XmlNameAuthentication] = value; }
        }

        /// <summary>
        /// The section Analyse
        /// </summary>
        public RightItemCollection Analyse
        {
            get { return (RightItemCollection)_mArrRightSections[XmlNameAnalyse]; }
            set { _mArrRightSections[XmlNameAnalyse] = value; }
        }

        /// <summary>
        /// The section Administration
        /// </summary>
        public RightItemCollection Administration
        {
            get { return (RightItemCollection)_mArrRightSections[XmlNameAdministration]; }
            set { _mArrRightSections[XmlNameAdministration] = value; }
        }

        /// <summary>
        /// Get a property, by name
        /// </summary>
        /// <param name="Key">A key (Authentication, Administration)</param>
        /// <returns>A <see cref="RightItemCollection"></see> containing all the property for the section</returns>
        public new RightItemCollection this[string Key]
        {
            // When the key is absent, the getter returns null instead of indexing the list. The
            // new modifier hides the base class indexer for callers typed as Right.
            get
            {
               
                if (!_mArrRightSections.ContainsKey(Key))
                    return null;

                return (RightItemCollection)_mArrRightSections[Key];
            }
            // The setter adds the key when it is absent and replaces it otherwise. Unlike
            // AddSection, it can also replace the three standard sections.
            set
            {
                if (!_mArrRightSections.ContainsKey(Key))
                {
                    _mArrRightSections.Add(Key,value);
                    return;
                }

                _mArrRightSections[Key] = value;
            }
        }

        /// <summary>
        /// Add an empty section to the right
        /// </summary>
        /// <param name="SectionName">The name of the section</param>
        public void AddSection(string SectionName)
        {
            // Standard names and existing names are ignored, so AddSection never replaces a
            // collection. A new section starts empty, and ToXml writes it as an element with no
            // children.
            if (SectionName == XmlNameAuthentication) return;
            if (SectionName == XmlNameAdministration) return;
            if (SectionName == XmlNameAnalyse) return;

            if (_mArrRightSections.ContainsKey(SectionName)) return;

            _mArrRightSections.Add(SectionName, new RightItemCollection());
        }
        
        /// <summary>
        /// Remove a section
        /// </summary>
        /// <param name="SectionName">The name of the section to remove</param>
        public void RemoveSection(string SectionName)
        {
            //Impossible to remove the standards sections
            if (SectionName == XmlNameAuthentication) return;
            // The standard sections cannot be removed because GetAuthorizationHash and CanSave
            // read Analyse and Administration by name.
            if (SectionName == XmlNameAdministration) return;
            if (SectionName == XmlNameAnalyse) return;

            _mArrRightSections.Remove(SectionName);
            
        }

        /// <summary>
        /// Convert the right sections into a XML string.
        /// </summary>
        /// <returns>XML string containing all the sections of the right.</returns>
       public string ToXml()
        {
            //Basic infos
            string strXml = "<" + XmlNameRoot + " " + XmlAttVersion + "=\"" + XmlCurrentVersion + "\">";

            //Launch the ToXML for all items
            for (int i = 0; i < _mArrRightSections.Count; i++)
            {
                // Each section becomes an element named after its key that wraps its items' XML.
                // For example: <root
                // v="1.0"><authentication>…</authentication><analyse>…</analyse>…</root>.
                // InitRightItems parses this shape back into the same sections.
                strXml += "<" + _mArrRightSections.GetKey(i) + ">";
                strXml += ((RightItemCollection)_mArrRightSections[i]).ToXml();
                strXml += "</" + _mArrRightSections.GetKey(i) + ">";
            }
            strXml += "</" + XmlNameRoot + ">";

            return strXml;
        }

       /// <summary>
       /// The order of steps matters. Forced item values must be in place before ToXml writes the
       /// definition, and UpdateAuthorization runs before the version stamp so its upgrade rules
       /// see the previous version. This override always returns true.
       /// </summary>
       protected override bool CanSave()
       {
           // Every Analyse and Administration item, and every descendant, becomes visible with
           // Level All. Authentication items are not touched.
           if (Id == DefaultRightAdminId)
           {
               //For the administrator, all rights are authorized
               for (int i = 0; i < Analyse.Count; i++)
               {
                   SetAllRightItemsTo(Analyse[i], true, Level.All);
               }

               for (int i = 0; i < Administration.Count; i++)
               {
                   SetAllRightItemsTo(Administration[i], true, Level.All);
               }
           }

           // Every Administration item and its descendants are hidden with Level None. Analyse and
           // Authentication items keep their values.
           if (Id == DefaultRightUserId)
           {
               //For the user, no authorization
               Administration["Administration"].Visible = false;
               for (int i = 0; i < Administration.Count; i++)
               {
                   SetAllRightItemsTo(Administration[i], false, Level.None);
               }
           }

           //Compress the right
           MyDbObject[Table.Rights.Definition].Value = ToXml();
           // If the authorizations column already holds JSON, the forced item values above do not
           // rebuild it. Only keys missing from the stored table are derived from the current
           // items.
           UpdateAuthorization();

           // set the latest version any right in DB can ever been
           this.Version = RightVersion.V6039;
           
           return true;
       }

       /// <summary>
       /// Applies the values to the item, then recursively to each child in order, so a whole
       /// subtree of any depth ends up with the same visibility and level.
       /// </summary>
       private void SetAllRightItemsTo(RightItem Item, bool Visible, Right.Level Level)
       {
           Item.Visible = Visible;
           Item.Level = Level;
           for (int i = 0; i < Item.Count; i++)
           {
               SetAllRightItemsTo(Item[i], Visible,Level);
           }
       }

        /// <summary>
        /// CanDelete runs first, so the default rights are refused before any SQL executes. For
        /// example, deleting right 7 runs an update setting the users' right column to 2 where it
        /// equals 7, then calls the base delete. If the update fails, the error is recorded and
        /// false is returned without the base delete.
        /// </summary>
        public override bool Delete()
        {
            if (!CanDelete())
                return false;
            string strSql = "UPDATE " + Table.Users.TableName + " SET " + Table.Users.RightId + "=" + DefaultRightUserId.ToString() + " WHERE " + Table.Users.RightId + "=" + Id.ToString();
            Query oQuery = QueryFactory.GetQuery();
            if (!oQuery.Execute(strSql))
            {
                
                SetException(new System.Web.Management.SqlExecutionException("Could not reset a default right to the users", oQuery.LastException), true);

                return false;
            }

            return base.Delete();
        }

        /// <summary>
        /// The default admin (1) and default user (2) rights cannot be deleted. The recorded
        /// CouldNotDeleteDefaultItemException explains the false result to the caller.
        /// </summary>
        protected override bool CanDelete()
        {
            if (Id == DefaultRightAdminId || Id == DefaultRightUserId)
            {
                SetException(new CouldNotDeleteDefaultItemException(this), true);

                return false;
            }

            return true;
        }
    }
}
