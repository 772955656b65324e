/*
 * Creates, looks up, aggregates, imports, copies and serialises survey sub-populations. Records
 * come from the SubPopulations table, from XML, from remote survey-file calls, or from the
 * context's list of temporary items. A sub-population holds either a free script or a GUI
 * definition of up to four question conditions joined by three AND/OR operators. ToScript turns
 * either form into the script that SubPopulation.Save and AggregateWith hand to the
 * SyvonixVistaCtrl engine. Ids at or below -10000 are temporary engine ids, kept in
 * context.TemporarySubPopulations rather than the database. Id -1 stands for the built-in 'All
 * interviews' item.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;
using VelsaTix.Analysis.XTab;
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using VelsaTix.DataAccessLayer.Schemas;
using VelsaTix.Exceptions;
using VelsaTix.Exchange;
using VelsaTix.Security.Cryptography;
using VelsaTix.Survey.Scripting;
using VelsaTix.User;
using DorreVan;
using Converter = MelveZo.Converter;
using MathUsefull = MelveZo.MathUsefull;
using HashList = MelveZo.HashList;

#endregion

namespace VelsaTix.Survey.UserData
{
    public static class SubPopulationFactory
    {
        #region Constants

        public const string ObjectType = "subpopulation";
        /// <summary>
        /// Id of the SubPopulationDefault item. The aggregator and AggregateWith skip it, and
        /// portfolio-link allowed lists use it to ask for the default item to be added.
        /// </summary>
        public const int AllInterviewsId = -1;

        public const string XmlSubPopulations = "SubPopulations";
        public const string XmlSubPopulation = "SubPopulation";
        public const string XmlId = "ID";

        /// <summary>
        /// Both GetEncryptedKey and GetFromEncryptedKey pass this constant to the Rijndael engine,
        /// so a key only decrypts if both sides use the same value.
        /// </summary>
        const string EncryptionKey = "<encryption-key>";

        #endregion

        public static ISubPopulationsAggregator GetAggregator(IContext context)
        {
            return new SubPopulationsAggregator(context);
        }

        public static ISubPopulationsAggregator GetAggregator(IContext context, IEnumerable<int> subPopulationIds)
        {
            return new SubPopulationsAggregator(context, subPopulationIds);
        }

        /// <summary>
        /// Turns the sub-population id into an opaque, URL-safe token. The id is formatted with the
        /// invariant culture, encrypted, then URL-encoded. For example, id 42 becomes the
        /// encryption of the text "42".
        /// </summary>
        public static string GetEncryptedKey(ISubPopulation subPopulation)
        {
            var engine = new CryptographyEngine(CryptographyEngine.AlgorithmType.Rijndael);
            string encryptedValue = engine.Encrypt(subPopulation.Id.ToString(CultureInfo.InvariantCulture), EncryptionKey);
            return HttpUtility.UrlEncode(encryptedValue);
        }

        /// <summary>
        /// Reverses GetEncryptedKey. The key goes to Decrypt exactly as given, with no URL decoding
        /// here. A decrypted value that is empty or not numeric gives null. Otherwise the id is
        /// resolved through GetSubPopulation, so temporary ids are found in the context list too.
        /// </summary>
        public static ISubPopulation GetFromEncryptedKey(IContext context, string key)
        {
            var engine = new CryptographyEngine(CryptographyEngine.AlgorithmType.Rijndael);
            string value = engine.Decrypt(key, EncryptionKey);

            if (value == string.Empty)
                return null;

            if (!MathUsefull.IsNumber(value))
                return null;

            int subPopulationId = Converter.ToInt(value);
            ISubPopulation subPopulation = GetSubPopulation(context, subPopulationId);

            return subPopulation;
        }
        #region GetInstance

        public static ISubPopulation GetSubPopulation(IContext context)
        {
            return new SubPopulation(context);
        }

        /// <summary>
        /// Finds a non-deleted sub-population of the current survey, created by the current user,
        /// by exact name. If the database has no match, the context's temporary items are searched.
        /// Returns null if the context lacks a survey or user, or if nothing matches.
        /// </summary>
        public static ISubPopulation GetSubPopulationByName(IContext context, string name)
        {
            if (((context != null ? context.Survey : null) == null) || (context.User == null))
                return null;

            // The name goes through Query.FormatString before being placed inside the quoted
            // literal. Survey and user ids are appended as numbers.
            string sqlQuery =
                "SELECT * FROM " + Table.SubPopulations.TableName + " WHERE " + Table.SubPopulations.Name + "='" +
                Query.FormatString(name) + "' AND " + Table.SubPopulations.IsDeleted + "=0 AND " +
                Table.SubPopulations.SurveyId + "=" + context.Survey.Id + " AND " + Table.SubPopulations.CreatedBy + "=" +
                context.User.Id;

            Query query = QueryFactory.GetQuery();
            IDataReader reader = query.GetReader(sqlQuery);

            if (reader == null)
                return null;

            ISubPopulation subPopulation = null;

            // Only the first matching row is used; any further rows with the same name are
            // ignored.
            if (reader.Read())
            {
                subPopulation = new SubPopulation(context,
                    new DbObjectComposite(context, Table.SubPopulations, reader));
            }
            reader.Close();

            // A temporary match is returned straight away, so the IsDeleted and SurveyId checks
            // below apply only to database rows. The name comparison is ordinal and
            // case-sensitive.
            if (subPopulation == null)
            {
                foreach (ISubPopulation temporarySubPopulation in context.TemporarySubPopulations)
                {
                    if (temporarySubPopulation.Name == name)
                    {
                        return temporarySubPopulation;
                    }
                }
            }

            if (subPopulation == null)
                return null;

            // These checks repeat the SQL filter against the loaded object, so a row that comes
            // back deleted or from another survey still yields null.
            if (subPopulation.IsDeleted)
                return null;

            if (subPopulation.SurveyId != context.Survey.Id)
                return null;

            return subPopulation;
        }

        /// <summary>
        /// Ids at or below -10000 (the same value as SubPopulation.FirstTempSubpopulationId) are
        /// looked up first in the context's temporary list. If no temporary item matches, the id
        /// still falls through to a normal load. A load that records a LastException returns null
        /// instead of a half-built object.
        /// </summary>
        public static ISubPopulation GetSubPopulation(IContext context, int subPopulationId)
        {
            if (subPopulationId <= -10000)
            {
                foreach (ISubPopulation temporarySubPopulation in context.TemporarySubPopulations)
                {
                    if (temporarySubPopulation.Id == subPopulationId)
                    {
                        return temporarySubPopulation;
                    }
                }
            }

            var subPopulation = new SubPopulation(context, subPopulationId);

            if (subPopulation.LastException != null)
                return null;

            return subPopulation;
        }


        /// <summary>
        /// Returns a fresh SubPopulationDefault on every call, with id AllInterviewsId and a
        /// translated name.
        /// </summary>
        public static ISubPopulation GetAllInterviews(IContext context)
        {
            return new SubPopulationDefault(context);
        }

        public static ISubPopulation GetSubPopulation(IContext context, DbObjectComposite dbObject)
        {
            return new SubPopulation(context, dbObject);
        }

        public static ISubPopulation GetSubPopulation(IContext context, XmlNode node, ePortfolioItemLoadingType loadingType)
        {
            return new SubPopulation(context, node, loadingType);
        }

        /// <summary>
        /// Used when a crosstab definition is imported. Unless MatchSubPopulationByName is set, the
        /// XML is always imported, which creates and saves a new record. When matching by name, an
        /// existing sub-population with the XML's name, for the definition context's survey and
        /// user, is reused. If none exists, the import runs as usual.
        /// </summary>
        public static ISubPopulation GetSubPopulation(IContext context, XmlNode node, IXTabDefinitionContext definitionContext, IPortfolioReport report)
        {
            if (!definitionContext.MatchSubPopulationByName)
            {
                return new SubPopulation(context, node, definitionContext, report);
            }
            else
            {
                XmlAttributeCollection attributes = node.Attributes;
                string subPopulationName = Converter.GetXmlValue(string.Empty, attributes["name"]);

                // A missing or empty name attribute is reported and yields null; the code does not
                // fall back to importing.
                if (subPopulationName == string.Empty)
                {
                    report.Append("Could not find the name of the sub-population");
                    return null;
                }

                string sqlQuery =
                "SELECT * FROM " + Table.SubPopulations.TableName + " WHERE " + Table.SubPopulations.Name + "='" +
                Query.FormatString(subPopulationName) + "' AND " + Table.SubPopulations.IsDeleted + "=0 AND " +
                Table.SubPopulations.SurveyId + "=" + definitionContext.SurveyId + " AND " + Table.SubPopulations.CreatedBy + "=" +
                definitionContext.UserId;

                Query query = QueryFactory.GetQuery();
                IDataReader reader = query.GetReader(sqlQuery);

                ISubPopulation subPopulation = null;

                if (reader.Read())
                {
                    subPopulation = new SubPopulation(context,
                        new DbObjectComposite(context, Table.SubPopulations, reader));
                }

                reader.Close();

                // If no row matched, the node is imported through the report-based LoadFromXml,
                // which saves it as a new record.
                return subPopulation ?? new SubPopulation(context, node, definitionContext, report);
            }
        }

        /// <summary>
        /// Asks the survey's server for one sub-population definition by survey id and
        /// sub-population id. The returned XML is then loaded with Static loading. An empty
        /// response or XML that fails to parse gives null.
        /// </summary>
        public static ISubPopulation GetSubPopulationFromSurveyFile(IContext context,
            int subPopulationId)
        {
            if (context.Survey == null)
                return null;

            IRemoteCall remoteCall = RemoteFactory.GetRemoteCall(context, eRemoteService.SyvonixVistaManager);

            var parameters = new HashList();
            parameters.Add("sryId", context.Survey.Id);
            parameters.Add("spId", subPopulationId);

            IServer server = ServerFactory.GetServer(context, context.Survey.ServerId);
            string responseXml = remoteCall.CallAndWaitResponse(server, "GetSubPopDefFromSurvey", parameters);

            if (responseXml == string.Empty)
                return null;

            var xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.LoadXml(responseXml);
            }
            catch
            {
                return null;
            }

            // Static loading never takes the early exit that Dynamic loading uses for existing
            // records. When the definition differs from the stored one, the object ends up saved
            // as a temporary engine item.
            ISubPopulation sp = new SubPopulation(context, xmlDoc.DocumentElement, ePortfolioItemLoadingType.Static);

            return sp;
        }

        public static ISubPopulationCollection GetCollection()
        {
            // Empty collection with no context: load is false, so nothing is read and no default
            // item is added.
            return new SubPopulationCollection(null, false, false);
        }

        /// <summary>
        /// Loads with the constructor defaults (load true, all false): the 'All interviews' item
        /// followed by the user's sub-populations from GetSQLQueryForCollection.
        /// </summary>
        public static ISubPopulationCollection GetCollection(IContext context)
        {
            return new SubPopulationCollection(context);
        }

        /// <summary>
        /// Loads every non-deleted sub-population of the survey, whoever created it. PortfolioLink
        /// authentication still takes precedence over this flag.
        /// </summary>
        public static ISubPopulationCollection GetAllSubPopulations(IContext context)
        {
            return new SubPopulationCollection(context, true, true);
        }

        /// <summary>
        /// Builds a list of id/name pairs from the survey file on the survey's server. The
        /// collection is created without loading, so it holds no 'All interviews' item. Whatever
        /// has been built is returned, even when the context is incomplete, the response is empty
        /// or the HashList XML does not parse.
        /// </summary>
        public static ISubPopulationCollection GetCollectionFromSurveyFile(IContext context)
        {
            ISubPopulationCollection spColl = new SubPopulationCollection(context, false, false);

            if ((context == null) || (context.Survey == null))
                return spColl;

            IRemoteCall remoteCall = RemoteFactory.GetRemoteCall(context, eRemoteService.SyvonixVistaManager);

            var parameters = new HashList();
            parameters.Add("sryId", context.Survey.Id);

            IServer server = ServerFactory.GetServer(context, context.Survey.ServerId);
            string responseXml = remoteCall.CallAndWaitResponse(server, "GetSubPopListFromSurvey", parameters);

            if (responseXml == string.Empty)
                return spColl;

            var hl = new HashList();
            if (!hl.FromXml(responseXml))
                return spColl;

            for (int i = 0; i < hl.Count; i++)
            {
                // Each HashList entry maps a sub-population id (its key) to a name (its value).
                // For example, key "12" with value "Men" gives an object with Id 12 and Name
                // "Men".
                int id = Converter.ToInt(hl.GetKey(i));
                string name = hl[i].ToString();

                // This constructor only fills the id, name, creator and ApplyTo columns and does
                // not read the database. If context.User is null it leaves them unset.
                spColl.Add(new SubPopulation(context, id, name));
            }
            return spColl;
        }

        /// <summary>
        /// Returns one XML fragment per line, one for each row of the user's sub-populations,
        /// ordered by Id. The rows are read through the same SQL that LoadUserCollection uses.
        /// </summary>
        public static string SerializeCollectionToXml(IContext context)
        {
            string sqlQuery = GetSQLQueryForCollection(context, "*", " ORDER BY " + Table.SubPopulations.Id);

            Query query = QueryFactory.GetQuery();
            IDataReader reader = query.GetReader(sqlQuery);

            var sb = new StringBuilder();

            while (reader.Read())
            {
                IDbFieldCollection dbFields = DbObjectFactory.GetDbFieldCollection(Table.SubPopulations.InternalSchema, reader);   
                sb.AppendLine(dbFields.SerializeToXml());
            }

            reader.Close();

            return sb.ToString();
        }

        /// <summary>
        /// Returns an empty string when the context has no user or survey. Otherwise the field list
        /// and order-by clause go unchanged to DbObjectCollectionBase.GetSharedSqlString.
        /// </summary>
        private static string GetSQLQueryForCollection(IContext context, string fieldsSelection = "*",
            string orderByClause = " ORDER BY ##fieldName##")
        {
            if ((context == null) || (context.User == null) || (context.Survey == null))
                return "";

            return DbObjectCollectionBase.GetSharedSqlString(Table.SubPopulations, context.User, context.Survey.Id,
                false, fieldsSelection, orderByClause);
        }

        #endregion

        #region Nested type: SubPopulationsAggregator

        /// <summary>
        /// Collects sub-populations and, on Aggregate, reduces them to the single ISubPopulation
        /// exposed by SubPopulation. Aggregate must run before that property is read; until then it
        /// is null.
        /// </summary>
        private sealed class SubPopulationsAggregator : BasicListBase<ISubPopulation>, ISubPopulationsAggregator
        {
            readonly IContext _context;

            public SubPopulationsAggregator(IContext context)
            {
                _context = context;
                LastException = null;
                SubPopulation = null;
            }

            public SubPopulationsAggregator(IContext context, IEnumerable<int> subPopulationIds)
                : this(context)
            {
                // Ids equal to AllInterviewsId are dropped before lookup. Lookups that return null
                // or an object with Id 0 are skipped too. So {-1, 5, 99} keeps only 5 when 99
                // cannot be loaded.
                foreach (ISubPopulation subPopulation in from id in subPopulationIds
                                                         where id != SubPopulationFactory.AllInterviewsId
                                                         select SubPopulationFactory.GetSubPopulation(context, id)
                                                             into item
                                                             where item != null && item.Id != 0
                                                             select item)
                {
                    Add(subPopulation);
                }
            }

            #region ISubPopulationsAggregator Members

            public Exception LastException { get; private set; }

            /// <summary>
            /// No members gives 'All interviews'. One member is used as is. Two or more are merged
            /// into a new temporary sub-population through AggregateWith. On failure, that object's
            /// LastException is copied here and false is returned, leaving SubPopulation unchanged.
            /// </summary>
            public bool Aggregate()
            {
                if (Count == 0)
                {
                    SubPopulation = SubPopulationFactory.GetAllInterviews(_context);
                    return true;
                }

                if (Count == 1)
                {
                    SubPopulation = this[0];
                    return true;
                }

                ISubPopulation subPopulation = new SubPopulation(_context);
                if (!subPopulation.AggregateWith(this))
                {
                    LastException = subPopulation.LastException;
                    return false;
                }

                SubPopulation = subPopulation;
                return true;
            }

            public ISubPopulation SubPopulation { get; private set; }

            #endregion
        }

        #endregion

        #region Nested type: SubPopulationGUICondition

        /// <summary>
        /// One of the four slots of a GUI definition. It holds a question id, a condition type used
        /// as an index into fixed keyword tables, and a semicolon-separated value list. A
        /// QuestionId of -1 marks an empty slot, and every output method then returns an empty
        /// string.
        /// </summary>
        [Serializable]
        class SubPopulationGUICondition : ISubPopulationGUICondition
        {
            public const string XmlCondition = "Condition";
            public const string XmlConditionId = "ID";

            const string XmlQuestion = "Question";
            const string XmlQuestionKey = "QuestionKey";
            const string XmlType = "Type";
            const string XmlValues = "Values";

            readonly IContext _context;
            /// <summary>
            /// Stored 1-based (slot 0 becomes 1). It fills the {0} in the column-name formats such
            /// as Questionid and is written as the XML ID attribute.
            /// </summary>
            int _index;
            /// <summary>
            /// Semicolon-separated entry codes or values. For a closed question these are response
            /// identifiers; for an open one, the first and second comparison operands.
            /// </summary>
            readonly string _selectionsEntryCodes = string.Empty;

            /// <summary>
            /// Reads slot _index from the row through formatted column names. The question key is
            /// resolved to an id by the engine. If the row is unsaved (Id 0), the engine is missing
            /// or the key is unknown, the slot stays empty with type -1.
            /// </summary>
            public SubPopulationGUICondition(IContext context, int index, DbObjectComposite dbObject)
            {
                ConditionType = -1;
                QuestionId = -1;
                _context = context;
                Init(index);

                if ((dbObject.Id == 0) || (_context == null) || (_context.SyvonixVistaCtrl == null))
                    return;

                string questionKey =
                    dbObject[String.Format(Table.SubPopulations.Questionid, _index)].ValueAsString;

                object questionId;
                _context.SyvonixVistaCtrl.GetQuestionFromKey(questionKey, out questionId);
                if (questionId == null)
                    return;

                QuestionId = (int)questionId;
                ConditionType = dbObject[String.Format(Table.SubPopulations.ConditionType, _index)].ValueAsInt;
                _selectionsEntryCodes = dbObject[String.Format(Table.SubPopulations.Values, _index)].ValueAsString;
            }

            /// <summary>
            /// Rebuilds a slot from a Condition element written by ToXml. The QuestionKey attribute
            /// is resolved through the engine; the Type and Values attributes keep their defaults
            /// when absent.
            /// </summary>
            public SubPopulationGUICondition(IContext context, int index, XmlNode node)
            {
                ConditionType = -1;
                QuestionId = -1;
                _context = context;
                Init(index);

                if ((_context == null) || (_context.SyvonixVistaCtrl == null) || (node == null) || (node.Attributes == null))
                    return;

                XmlAttributeCollection attributes = node.Attributes;

                string questionKey = Converter.GetXmlValue(string.Empty, attributes[XmlQuestionKey]);
                if (questionKey == string.Empty)
                    return;


                object questionId;
                _context.SyvonixVistaCtrl.GetQuestionFromKey(questionKey, out questionId);
                if (questionId == null)
                    return;

                QuestionId = (int)questionId;
                ConditionType = Converter.GetXmlValue(ConditionType, attributes[XmlType]);
                _selectionsEntryCodes = Converter.GetXmlValue(_selectionsEntryCodes, attributes[XmlValues]);
            }

            /// <summary>
            /// Import variant: the question is found by its shortcut in the Question attribute
            /// rather than by key. Both Question and Type attributes must be present; otherwise the
            /// slot silently stays empty. An empty shortcut or unknown question is written to the
            /// report.
            /// </summary>
            public SubPopulationGUICondition(IContext context, int index, XmlNode node, IPortfolioReport report)
            {
                ConditionType = -1;
                QuestionId = -1;
                _context = context;
                Init(index);

                if (!(_context != null && _context.SyvonixVistaCtrl != null && node != null) || node.Attributes == null)
                    return;

                if ((node.Attributes[XmlQuestion] == null) || (node.Attributes[XmlType] == null))
                    return;

                string questionShortcut = node.Attributes[XmlQuestion].Value;

                if (questionShortcut == string.Empty)
                {
                    report.Append("The shortcut of question is empty, cannot create the condition for the sub-population");
                    return;
                }

                IQuestion question = QuestionFactory.GetQuestionByShortcut(_context, questionShortcut);
                if (question == null)
                {
                    report.Append("Cannot found the question with the shortcut '" + questionShortcut + "' into the condition of sub-population");
                    return;
                }

                QuestionId = question.Id;
                ConditionType = Converter.GetXmlValue(ConditionType, node.Attributes[XmlType]);
                _selectionsEntryCodes = Converter.GetXmlValue(_selectionsEntryCodes, node.Attributes[XmlValues]);
            }

            public SubPopulationGUICondition(IContext context, int index)
            {
                ConditionType = -1;
                QuestionId = -1;
                _context = context;
                Init(index);
            }

            /// <summary>
            /// Turns the caller's 0-based slot number into the 1-based index used for column names
            /// and XML ids.
            /// </summary>
            void Init(int index)
            {
                _index = index + 1;
            }

            #region ISubPopulationGUICondition Members

            public int QuestionId { get; }

            public int ConditionType { get; }

            public string GetEntryCodesSelection()
            {
                return _selectionsEntryCodes;
            }

            /// <summary>
            /// Builds one condition of the engine script. The question is reloaded by id each time;
            /// if it cannot be refreshed, the result is empty. The question is referenced as
            /// ^shortcut(key)^.
            /// </summary>
            public string ToScript()
            {
                if (QuestionId == -1)
                    return string.Empty;

                IQuestion question = QuestionFactory.GetQuestion(_context);
                question.Id = QuestionId;
                if (!question.Refresh(false))
                    return string.Empty;

                string[] kw = { "Has", "HasNone", "HasAll", "HasAndNoOther", "HasAllAndNoOther" };
                string[] val = { "##Q## = -999999.99", "##Q## = -888888.88", "##Q## = ##A##", "##Q## <> ##A##", "##Q## < ##A##", "##Q## <= ##A##", "##Q## > ##A##", "##Q## >= ##A##", "##Q## >= ##A## AND ##Q## <= ##B##", "##Q## < ##A## OR ##Q## > ##B##" };

                string questionScript = "^" + question.Shortcut + "(" + question.Key + ")^";

                string condition;
                if (question.IsClosed())
                {
                    string selection = "";
                    // Closed question: every code is quoted, empty ones included, and the keyword
                    // comes from kw by ConditionType. Shortcut Q1, key K, type 0, values "1;3"
                    // gives (^Q1(K)^ Has {"1";"3"}).
                    string[] parts = _selectionsEntryCodes.Split(';');
                    foreach (string part in parts)
                    {
                        if (selection != "") selection += ";";
                        selection += "\"" + part + "\"";
                    }
                    condition = questionScript + " " + kw[ConditionType] + " {" + selection + "}";
                }
                else
                {
                    // Open question: the template from val is filled with the question and with
                    // the first and second values. Type 8 with values "18;65" gives (^Q1(K)^ >= 18
                    // AND ^Q1(K)^ <= 65). A missing second value becomes an empty string.
                    condition = val[ConditionType].Replace("##Q##", questionScript);
                    string[] parts = _selectionsEntryCodes.Split(';');
                    condition = condition.Replace("##A##", parts.Length > 0 ? parts[0] : string.Empty);
                    condition = condition.Replace("##B##", parts.Length > 1 ? parts[1] : string.Empty);
                }
                return "(" + condition + ")";
            }

            /// <summary>
            /// Readable form of the condition for display. Labels come from the context translation
            /// when one exists; otherwise the built-in English strings at the same index are used.
            /// </summary>
            public override string ToString()
            {
                if (QuestionId == -1)
                    return string.Empty;

                string[] lblClose = { "lblKwAtLeastOne", "lblKwNone", "lblKwAll", "lblKwAtLeastOneAndNoOther", "lblKwAllAndNoOther" };
                string[] valClose = { "=(At least one)", "=(None)", "=(All)", "=(At least one and no other)", "=(All and no other)" };
                string[] lblNoClose = { "lblKwXIsDK", "lblKwIsNA", "lblKwX=A", "lblKwX<>A", "lblKwX<A", "lblKwX<=A", "lblKwX>A", "lblKwX>=A", "lblKwA<=X<=B", "lblKwX<AorX>B" };
                string[] valNoClose = { "[x] is `Don't know`", "[x] is `Not asked`", "[x]=[a]", "[x]<>[a]", "[x]<[a]", "[x]<=[a]", "[x]>[a]", "[x]>=[a]", "[a]<=[x]<=[b]", "[x]<[a] or [x]>[b]" };

                IQuestion question = QuestionFactory.GetQuestion(_context);
                question.Id = QuestionId;
                if (!question.Refresh(false))
                    return string.Empty;

                Translation translation = ((_context != null) && (_context.Translation != null)) ? _context.Translation : null;

                string questionCaption = question.ShortCaption;
                // The label arrays run parallel to kw and val in ToScript, so ConditionType picks
                // the same condition in both methods.
                string condition = (translation != null) ? translation[question.IsClosed() ? lblClose[ConditionType] : lblNoClose[ConditionType]] :
                    (question.IsClosed() ? valClose[ConditionType] : valNoClose[ConditionType]);
                string[] parts = _selectionsEntryCodes.Split(';');

                string result = ((translation != null) ? translation["lblKwIf"] + " " : "If ");

                if (question.IsClosed())
                {
                    string selection = string.Empty;

                    foreach (string part in parts)
                    {
                        // Unlike ToScript, empty codes and codes with no matching response are
                        // dropped. For example, Gender with codes "1;2" of type 0 shows as If
                        // 'Gender'=(At least one){'Male', 'Female'}.
                        if (part == string.Empty)
                        {
                            continue;
                        }

                        IResponse response = question.Responses.GetFromUniqueIdentifier(part);

                        if (response == null)
                        {
                            continue;
                        }

                        if (selection != string.Empty) selection += ", ";
                        selection += "'" + response.Caption + "'";
                    }

                    selection = "{" + selection + "}";
                    result += string.Format("'{0}'{1}{2}", questionCaption, condition, selection);
                }
                else
                {
                    // Open question: [x] becomes the quoted caption and [a]/[b] become the first
                    // two values. Type 8 with "18;65" gives If 18<='Age'<=65.
                    string conditionScript = condition.Replace("[x]", "'" + questionCaption + "'");
                    conditionScript = conditionScript.Replace("[a]", parts.Length > 0 ? parts[0] : string.Empty);
                    conditionScript = conditionScript.Replace("[b]", parts.Length > 1 ? parts[1] : string.Empty);

                    result += conditionScript;
                }

                return result;
            }

            /// <summary>
            /// Writes a self-closing Condition element that carries both the question key and the
            /// shortcut. Either constructor can read it back: the QuestionKey-based one uses ID
            /// minus 1 as the slot.
            /// </summary>
            public string ToXml()
            {
                if (QuestionId == -1)
                    return string.Empty;

                IQuestion question = QuestionFactory.GetQuestion(_context);
                question.Id = QuestionId;
                if (!question.Refresh(false))
                    return string.Empty;

                var sb = new StringBuilder();

                sb.Append("<Condition");
                sb.Append(Converter.GetXmlAttribute(XmlConditionId, _index));
                sb.Append(Converter.GetXmlAttribute(XmlQuestionKey, question.Key));
                sb.Append(Converter.GetXmlAttribute(XmlQuestion, question.Shortcut));
                sb.Append(Converter.GetXmlAttribute(XmlType, ConditionType));
                sb.Append(Converter.GetXmlAttribute(XmlValues, GetEntryCodesSelection()));
                sb.Append("/>");

                return sb.ToString();
            }

            #endregion
        }

        #endregion

        #region Nested type: SubPopulationGUIDefinition

        /// <summary>
        /// Fixed four-slot GUI definition. Logic12 joins slots 1 and 2, Logic34 joins slots 3 and
        /// 4, and Logic14 joins the two pairs.
        /// </summary>
        [Serializable]
        class SubPopulationGUIDefinition : ISubPopulationGUIDefinition
        {
            public const string XmlDefinition = "Logic";

            const string XmlLogic12 = "L12";
            const string XmlLogic34 = "L34";
            const string XmlLogic14 = "L14";

            /// <summary>
            /// Always four entries once built. It stays null when the XML constructors reject the
            /// node; ToScript checks for that case.
            /// </summary>
            readonly ArrayList _arrCondition;

            /// <summary>
            /// Reads the three operators and builds all four slots from the same row. Each slot
            /// resolves its own column names from its index.
            /// </summary>
            public SubPopulationGUIDefinition(IContext context, DbObjectComposite dbObject)
            {
                Logic12 = (eSubPopulationLogic)dbObject[Table.SubPopulations.Logic12].ValueAsInt;
                Logic14 = (eSubPopulationLogic)dbObject[Table.SubPopulations.Logic14].ValueAsInt;
                Logic34 = (eSubPopulationLogic)dbObject[Table.SubPopulations.Logic34].ValueAsInt;

                _arrCondition = new ArrayList();

                for (int i = 0; i < 4; i++)
                {
                    _arrCondition.Add(new SubPopulationGUICondition(context, i, dbObject));
                }
            }

            /// <summary>
            /// Starts with all operators set to AND and four empty slots. Each Condition child then
            /// replaces the slot given by its 1-based ID attribute. A node not named Logic, or
            /// without attributes, leaves _arrCondition null.
            /// </summary>
            public SubPopulationGUIDefinition(IContext context, XmlNode node)
            {
                Logic34 = eSubPopulationLogic.AND;
                Logic14 = eSubPopulationLogic.AND;
                Logic12 = eSubPopulationLogic.AND;

                IContext ctx = context;

                if ((node.Name != XmlDefinition) || (node.Attributes == null))
                    return;

                XmlAttributeCollection definitionAttributes = node.Attributes;

                Logic12 = (eSubPopulationLogic)Converter.GetXmlValue((int)Logic12, definitionAttributes[XmlLogic12]);
                Logic14 = (eSubPopulationLogic)Converter.GetXmlValue((int)Logic14, definitionAttributes[XmlLogic14]);
                Logic34 = (eSubPopulationLogic)Converter.GetXmlValue((int)Logic34, definitionAttributes[XmlLogic34]);

                _arrCondition = new ArrayList();

                for (int i = 0; i < 4; i++)
                {
                    _arrCondition.Add(new SubPopulationGUICondition(ctx, i));
                }

                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    XmlNode conditionNode = node.ChildNodes[i];

                    if (conditionNode.Name != SubPopulationGUICondition.XmlCondition)
                        continue;

                    XmlAttributeCollection conditionAttributes = conditionNode.Attributes;

                    // An ID outside 1 to 4 gives an index outside the four-element list.
                    int index = Converter.ToInt(conditionAttributes[SubPopulationGUICondition.XmlConditionId].Value) - 1;
                    _arrCondition[index] = new SubPopulationGUICondition(ctx, index, conditionNode);
                }
            }

            /// <summary>
            /// Import variant: the slots come from children named Condition0 to Condition3, which
            /// are already 0-based. Children with other names are ignored, and their slots stay
            /// empty.
            /// </summary>
            public SubPopulationGUIDefinition(IContext context, XmlNode node, IPortfolioReport report)
            {
                Logic34 = eSubPopulationLogic.AND;
                Logic14 = eSubPopulationLogic.AND;
                Logic12 = eSubPopulationLogic.AND;

                IContext ctx = context;

                if ((node.Name != XmlDefinition) || (node.Attributes == null))
                    return;

                XmlAttributeCollection definitionAttributes = node.Attributes;

                Logic12 = (eSubPopulationLogic)Converter.GetXmlValue((int)Logic12, definitionAttributes[XmlLogic12]);
                Logic14 = (eSubPopulationLogic)Converter.GetXmlValue((int)Logic14, definitionAttributes[XmlLogic14]);
                Logic34 = (eSubPopulationLogic)Converter.GetXmlValue((int)Logic34, definitionAttributes[XmlLogic34]);

                _arrCondition = new ArrayList();

                for (int i = 0; i < 4; i++)
                {
                    _arrCondition.Add(new SubPopulationGUICondition(ctx, i));
                }

                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    XmlNode conditionNode = node.ChildNodes[i];
                    switch (conditionNode.Name)
                    {
                        case "Condition0":
                            _arrCondition[0] = new SubPopulationGUICondition(ctx, 0, conditionNode, report);
                            break;
                        case "Condition1":
                            _arrCondition[1] = new SubPopulationGUICondition(ctx, 1, conditionNode, report);
                            break;
                        case "Condition2":
                            _arrCondition[2] = new SubPopulationGUICondition(ctx, 2, conditionNode, report);
                            break;
                        case "Condition3":
                            _arrCondition[3] = new SubPopulationGUICondition(ctx, 3, conditionNode, report);
                            break;
                    }

                }
            }
            #region ISubPopulationGUIDefinition Members

            public ISubPopulationGUICondition this[int index]
            {
                get { return (ISubPopulationGUICondition)_arrCondition[index]; }
            }

            public eSubPopulationLogic Logic12 { get; }

            public eSubPopulationLogic Logic14 { get; }

            public eSubPopulationLogic Logic34 { get; }

            /// <summary>
            /// Combines the slot scripts as ((s1 op12 s2) op14 (s3 op34 s4)), leaving out empty
            /// parts. Only AND maps to "AND"; any other logic value becomes "OR".
            /// </summary>
            public string ToScript()
            {
                if (_arrCondition == null)
                    return string.Empty;

                string s1 = this[0].ToScript();
                string o12 = Logic12 == eSubPopulationLogic.AND ? "AND" : "OR";
                string s2 = this[1].ToScript();
                string o14 = Logic14 == eSubPopulationLogic.AND ? "AND" : "OR";
                string s3 = this[2].ToScript();
                string o34 = Logic34 == eSubPopulationLogic.AND ? "AND" : "OR";
                string s4 = this[3].ToScript();

                // With only s1, s2 or neither set, p12 is the non-empty one or empty. For example,
                // s1 "(A)" with empty s2 gives p12 "(A)", later wrapped to "((A))".
                string p12 = s1.Length > 0 ? s1 : s2;
                if ((s1.Length > 0) && (s2.Length > 0))
                {
                    p12 = string.Format("{0} {1} {2}", s1, o12, s2);
                }
                // p12 is wrapped only when not empty; an empty first pair leaves the second pair
                // on its own below.
                if (p12.Length > 0) p12 = "(" + p12 + ")";

                string p34 = s3.Length > 0 ? s3 : s4;
                if ((s3.Length > 0) && (s4.Length > 0))
                {
                    p34 = string.Format("{0} {1} {2}", s3, o34, s4);
                }

                // If the first pair is empty, only p34 is used, wrapped once. When all four slots
                // are empty the body is "()". Example: s1 "(A)", s3 "(C)", s4 "(D)", Logic34 OR,
                // Logic14 AND gives (((A)) AND ((C) OR (D))).
                string script = p12.Length > 0 ? p12 : "(" + p34 + ")";
                if ((p12.Length > 0) && (p34.Length > 0))
                {
                    p34 = "(" + p34 + ")";
                    script = "(" + string.Format("{0} {1} {2}", p12, o14, p34) + ")";
                }

                // The GUI-mode header line is always prepended, so SubPopulation.ToScript does not
                // add its own header to GUI output.
                script = "'#askiascript -gui -v2.0\r\n" + script;
                return script;
            }

            /// <summary>
            /// Writes the Logic element with the three operators as integers and the four slots in
            /// order. Empty slots add nothing, so their positions come only from each Condition's
            /// ID.
            /// </summary>
            public string ToXml()
            {
                var sb = new StringBuilder();

                sb.Append("<" + XmlDefinition);
                sb.Append(Converter.GetXmlAttribute(XmlLogic12, (int)Logic12));
                sb.Append(Converter.GetXmlAttribute(XmlLogic34, (int)Logic34));
                sb.Append(Converter.GetXmlAttribute(XmlLogic14, (int)Logic14));
                sb.Append(">");

                for (int i = 0; i < 4; i++)
                {
                    sb.Append(this[i].ToXml());
                }

                sb.Append("</" + XmlDefinition + ">");

                return sb.ToString();
            }

            #endregion
        }

        #endregion

        #region Nested type: SubPopulationDefault

        [Serializable]
        class SubPopulationDefault : DbObjectNullBase, ISubPopulation
        {
            readonly IContext _context;

            public SubPopulationDefault(IContext context)
            {
                _context = context;

                string allInterviews = "";

                if (_context?.Translation != null)
                {
                    allInterviews = _context.Translation["txtAllInterviews"];
                }

                // An empty translation falls back to the English name.
                if (allInterviews == "") allInterviews = "All interviews";
                Init(AllInterviewsId, allInterviews);
            }

            #region ISubPopulation Members

            public int SurveyId
            {
                get
                {
                    return 0;
                }
                set
                {
                    throw new InvalidOperationException("Cannot set the survey id of 'All interviews' item");
                }
            }

            public string Script
            {
                get
                {
                    return string.Empty;
                }
                set
                {
                    throw new InvalidOperationException("Cannot set the script of 'All interviews' item");
                }
            }

            public string ToScript()
            {
                return string.Empty;
            }

            public string Description
            {
                get
                {
                    return string.Empty;
                }
                set
                {
                    throw new InvalidOperationException("Cannot set the description of 'All interviews' item");
                }
            }

            /// <summary>
            /// Never persisted: both Save overloads and every sharing change return false without
            /// recording an exception.
            /// </summary>
            public bool Save(eSubPopulationSaveMethod method)
            {
                return false;
            }

            public bool Save(IUser owner)
            {
                return false;
            }

            public bool AggregateWith(ISubPopulationsAggregator aggregator)
            {
                return false;
            }

            public object[] ToBooleanInterviews()
            {
                return null;
            }

            /// <summary>
            /// Returns the same instance, because the item does not depend on any survey.
            /// </summary>
            public ISubPopulation CopyTo(ISyvonixScriptAdapator adaptor, IPortfolioReport report)
            {
                return this;
            }

            public string ToXml()
            {
                return string.Empty;
            }

            /// <summary>
            /// Emits id and name. Description and md5 are added unless the session uses
            /// PortfolioLink authentication or there is no context. The adaptor is not used.
            /// </summary>
            public string ToJSON(ISyvonixScriptAdapator adaptor)
            {
                var sb = new JSONBuilder();

                sb.OpenObject();
                sb.Append("id", Id);
                sb.Append("name", Name);

                if ((_context != null) && (_context.Authentication != AuthenticationType.PortfolioLink))
                {
                    sb.Append("description", Description);
                    sb.Append("md5", GetMd5());
                }
                sb.CloseObject();

                return sb.ToString();
            }

            public DorreVan.SubPopulation ToAVSSubPopulation()
            {
                return null;
            }

            /// <summary>
            /// The verbose flag only decides whether an adaptor is created, and ToJSON(adaptor)
            /// here ignores it. Both forms therefore give the same JSON.
            /// </summary>
            public string ToJSON(bool verbose)
            {
                ISyvonixScriptAdapator adaptor = null;

                if (verbose)
                {
                    adaptor = SyvonixScriptAdaptorFactory.GetAdaptor((IContext)null);
                }

                return ToJSON(adaptor);
            }

            public string ToJSON()
            {
                return ToJSON(false);
            }

            #region Sharings

            public IUserSharingCollection GetSharings()
            {
                return UserSharingFactory.GetCollection((IContext)null);
            }

            public bool SaveSharing(IUserSharingBaseCollection collection)
            {
                return false;
            }

            public bool DeleteSharing(IUserSharingBaseCollection collection)
            {
                return false;
            }

            #endregion
            #endregion
        }

        #endregion

        #region Nested type: SubPopulation

        /// <summary>
        /// Database-backed sub-population stored in Table.SubPopulations through MyDbObject. Its
        /// Type column decides whether Script or the GUI definition is the source of ToScript.
        /// </summary>
        [Serializable]
        class SubPopulation : DbObjectBase, ISubPopulation
        {
            public const string XmlName = "name";

            const string XmlDesc = "Desc";
            const string XmlScript = "Script";

            /// <summary>
            /// Engine ids at or below this value are temporary. Values above it but below zero are
            /// error codes returned by the engine calls in Save and AggregateWith.
            /// </summary>
            public const int FirstTempSubpopulationId = -10000;
            /// <summary>
            /// Written to the Version column on every Save(method).
            /// </summary>
            const int LastVersion = 54;

            /// <summary>
            /// Lazily rebuilt from MyDbObject by the GUIDefinition property. XML loading replaces
            /// it directly, so it can differ from the stored condition columns until Save writes
            /// the script.
            /// </summary>
            ISubPopulationGUIDefinition _guidDefinition;

            /// <summary>
            /// New, unsaved sub-population, typed as a script.
            /// </summary>
            public SubPopulation(IContext context)
                : base(context, Table.SubPopulations)
            {
                PermissionKey = "subPopulations";
                Init();
                InitGUIDef();

                Type = eSubPopulationType.Script;
            }

            /// <summary>
            /// Loads by id through the base Init. A failed load is signalled by LastException,
            /// which GetSubPopulation checks.
            /// </summary>
            public SubPopulation(IContext context, int subPopulationId)
                : base(context, Table.SubPopulations)
            {
                PermissionKey = "subPopulations";
                Init(subPopulationId);
                InitGUIDef();
            }

            public SubPopulation(IContext context, int id, string name)
                : base(context, Table.SubPopulations)
            {
                PermissionKey = "subPopulations";
                Init();

                if (context?.User == null)
                    return;

                MyDbObject[Table.SubPopulations.Id].Value = id;
                MyDbObject[Table.SubPopulations.Name].Value = name;
                MyDbObject[Table.SubPopulations.CreatedBy].Value = context.User.Id;

                MyDbObject["ApplyTo"].Value = 1;
            }

            public SubPopulation(IContext context, DbObjectComposite dbObject)
                : base(context, Table.SubPopulations)
            {
                PermissionKey = "subPopulations";
                Init(dbObject);
            }

            public SubPopulation(IContext context, XmlNode node, ePortfolioItemLoadingType loadingType)
                : base(context, Table.SubPopulations)
            {
                PermissionKey = "subPopulations";
                LoadFromXml(node, loadingType);
            }

            public SubPopulation(IContext context, XmlNode node, IXTabDefinitionContext definitionContext, IPortfolioReport report)
                : base(context, Table.SubPopulations)
            {
                PermissionKey = "subPopulations";
                LoadFromXml(node, definitionContext, report);
            }

            /// <summary>
            /// Loads an exported SubPopulation element. The root name and a context survey are
            /// required; otherwise an exception is recorded and the object is left as is. When
            /// attributes exist, the stored record with the XML's ID is loaded first so that its
            /// definition can be compared with the XML.
            /// </summary>
            private void LoadFromXml(XmlNode node, ePortfolioItemLoadingType loadingType)
            {
                Init();
                if (node.Name != XmlSubPopulation)
                {
                    SetException(new InvalidRootXmlDefinitionException(this), true);
                    return;
                }

                if (Context?.Survey == null)
                {
                    SetException(new CouldNotLoadIncompleteContextException(this), true);
                    return;
                }
                MyDbObject[Table.SubPopulations.SurveyId].Value = Context.Survey.Id;

                XmlAttributeCollection attributes = node.Attributes;

                if (attributes != null)
                {
                    int spId = Converter.GetXmlValue(0, attributes[XmlId]);
                    Init(spId);
                    MyDbObject[Table.SubPopulations.SurveyId].Value = Context.Survey.Id;
                    InitGUIDef();

                    // Dynamic loading of a live, saved record keeps the database version and
                    // ignores the XML content.
                    if ((loadingType == ePortfolioItemLoadingType.Dynamic) && (Id != 0) && !IsDeleted)
                    {
                        return;
                    }

                    // Script of the stored record, taken before any XML values are applied, so
                    // that changes can be detected below.
                    string def = ToScript();

                    MyDbObject[Table.SubPopulations.Id].Value = spId;
                    MyDbObject[Table.SubPopulations.Name].Value =
                        Converter.GetXmlValue(Name, attributes[XmlName]);
                    MyDbObject[Table.SubPopulations.Description].Value =
                        Converter.GetXmlValue(Description, attributes[XmlDesc]);

                    for (int i = 0; i < node.ChildNodes.Count; i++)
                    {
                        if (node.ChildNodes[i].Name == XmlScript)
                        {
                            // A Script child makes this a script sub-population. A Logic child
                            // makes it GUI-based and replaces the definition. If both appear, the
                            // later child sets the final Type.
                            if (Type != eSubPopulationType.Script ||
                                Script != node.ChildNodes[i].InnerText)
                            {
                                MyDbObject[Table.SubPopulations.Script].Value = node.ChildNodes[i].InnerText;
                                Type = eSubPopulationType.Script;
                            }
                        }
                        else if (node.ChildNodes[i].Name == SubPopulationGUIDefinition.XmlDefinition)
                        {
                            ISubPopulationGUIDefinition guidDef = new SubPopulationGUIDefinition(Context,
                                node.ChildNodes[i]);
                            if (Type != eSubPopulationType.GUI ||
                                !GUIDefinition.Equals(guidDef))
                            {
                                _guidDefinition = guidDef;

                                Type = eSubPopulationType.GUI;
                            }
                        }
                    }

                    // If the XML leaves the generated script unchanged and the record is live, the
                    // loaded database object is kept as it is, with no temporary save.
                    string newDef = ToScript();
                    if ((newDef == def) && !IsDeleted)
                        return;

                    // Otherwise the new definition is turned into a plain script through the
                    // adaptor. Its Id is then cleared, so the Temporary save below registers it as
                    // a fresh temporary engine item.
                    Type = eSubPopulationType.Script;
                    ISyvonixScriptAdapator adator = SyvonixScriptAdaptorFactory.GetAdaptor(Context);
                    Script = adator.Uglify(newDef);
                }

                MyDbObject[Table.SubPopulations.Id].Value = 0;
                Save(eSubPopulationSaveMethod.Temporary);
            }

            /// <summary>
            /// Import from another environment. The object is always created as a new record owned
            /// by the definition context's user, in the definition context's survey. Unlike the
            /// other loader, the description comes from a Desc child element rather than an
            /// attribute.
            /// </summary>
            private void LoadFromXml(XmlNode node, IXTabDefinitionContext context, IPortfolioReport report)
            {
                Init();
                if (node.Name != XmlSubPopulation)
                {
                    SetException(new InvalidRootXmlDefinitionException(this), true);
                    return;
                }

                MyDbObject[Table.SubPopulations.SurveyId].Value = context.SurveyId;
                InitGUIDef();

                XmlAttributeCollection attributes = node.Attributes;
                if (attributes != null) MyDbObject[Table.SubPopulations.Name].Value = Converter.GetXmlValue(Name, attributes[XmlName]);
                report.AppendTitle("Import sub-population " + Name);

                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    switch (node.ChildNodes[i].Name)
                    {
                        case XmlDesc:
                            MyDbObject[Table.SubPopulations.Description].Value = node.ChildNodes[i].InnerText;
                            break;
                        // Script-based definitions are only reported as unsupported: no script
                        // text is stored, yet Type is still set to Script.
                        case XmlScript:
                            Type = eSubPopulationType.Script;
                            report.Append("The sub-population '" + Name + "' defined by script is not supported.");
                            break;
                        case SubPopulationGUIDefinition.XmlDefinition:
                            _guidDefinition = new SubPopulationGUIDefinition(Context, node.ChildNodes[i], report);
                            Type = eSubPopulationType.GUI;
                            break;
                    }
                }

                MyDbObject[Table.SubPopulations.Id].Value = 0;
                MyDbObject["ApplyTo"].Value = 1;
                MyDbObject[Table.SubPopulations.CreatedBy].Value = context.UserId;

                // Id 0 makes Save treat this as new, so default sharing is applied once the
                // database save succeeds.
                Save();
                report.Append("Creates new sub-population '" + Name + "'");
            }

            private void InitGUIDef()
            {
                _guidDefinition = new SubPopulationGUIDefinition(Context, MyDbObject);
            }
            #region ISubPopulation Members

            public int SurveyId
            {
                get
                {
                    return MyDbObject[Table.SubPopulations.SurveyId].ValueAsInt;
                }
                set
                {
                    MyDbObject[Table.SubPopulations.SurveyId].Value = value;
                }
            }

            /// <summary>
            /// Private view of the Type column as the enum; the raw integer is stored.
            /// </summary>
            eSubPopulationType Type
            {
                get { return (eSubPopulationType)MyDbObject[Table.SubPopulations.Type].ValueAsInt; }
                set { MyDbObject[Table.SubPopulations.Type].Value = (int)value; }
            }


            public string Script
            {
                get { return MyDbObject[Table.SubPopulations.Script].ValueAsString; }
                set { MyDbObject[Table.SubPopulations.Script].Value = value; }
            }

            public string Description
            {
                get { return MyDbObject[Table.SubPopulations.Description].ValueAsString; }
                set { MyDbObject[Table.SubPopulations.Description].Value = value; }
            }
            #endregion

            /// <summary>
            /// Builds the definition from the current columns on first use when none has been set
            /// by a constructor or by XML loading.
            /// </summary>
            ISubPopulationGUIDefinition GUIDefinition
            {
                get
                {
                    if (_guidDefinition == null)
                    {
                        _guidDefinition = new SubPopulationGUIDefinition(Context, MyDbObject);
                    }
                    return _guidDefinition;
                }
            }

            /// <summary>
            /// Saves a copy under a new owner. Clearing the Id makes Save(method) see a new record,
            /// so the current row is not updated.
            /// </summary>
            public bool Save(IUser owner)
            {
                MyDbObject[Table.SubPopulations.Id].Value = 0;
                MyDbObject[Table.SubPopulations.CreatedBy].Value = owner.Id;

                return Save();
            }

            /// <summary>
            /// Turns this object into a temporary sub-population combining the aggregator's
            /// members. The engine receives this object plus a semicolon list of member ids. It
            /// requires an engine, survey and user on the context.
            /// </summary>
            public bool AggregateWith(ISubPopulationsAggregator aggregator)
            {
                if ((Context?.SyvonixVistaCtrl == null) || (Context.Survey == null) || (Context.User == null))
                {
                    SetException(new CouldNotSaveIncompleteContextException(this), true);
                    return false;
                }

                string name = Name;
                string lst = "";
                // Names are joined with " AND " after any existing name. For example, members
                // "Men" (5) and "Adults" (8) on a new object give the name "Men AND Adults" and
                // the list "5;8".
                foreach (ISubPopulation subPopulation in aggregator)
                {
                    if (subPopulation.Id == AllInterviewsId)
                        continue;

                    if (string.IsNullOrEmpty(name))
                    {
                        name = subPopulation.Name;
                    }
                    else
                    {
                        name = name + " AND " + subPopulation.Name;
                    }

                    if (lst != "") lst += ";";
                    lst += subPopulation.Id.ToString();
                }

                // Name, survey and script only take the combined values when still unset. The
                // script defaults to "True".
                if (Name == "")
                {
                    Name = name;
                }

                if (SurveyId == 0)
                {
                    SurveyId = Context.Survey.Id;
                }

                if (Script == "")
                {
                    Script = "True";
                }
                ApplyTo = 1;

                DorreVan.SubPopulation sp = ToAVSSubPopulation();
                int spId = Context.SyvonixVistaCtrl.CreateTemporarySubPopulationEx(sp, lst);
                // Unlike Save, a returned 0 also counts as failure here: any value from -9999 to 0
                // is an error. The new id is stored on the object, but the object is not added to
                // context.TemporarySubPopulations.
                if ((spId > FirstTempSubpopulationId) && (spId <= 0))
                {
                    SetException(new SyvonixVistaCtrlCouldNotSaveException(this, spId), true);
                    return false;
                }

                MyDbObject[Table.SubPopulations.Id].Value = spId;

                return true;
            }

            /// <summary>
            /// Central save path. It stores permanent items in the database, then registers the
            /// definition with the engine, either as a temporary item or as a reload of a permanent
            /// one. The database is skipped for Temporary saves and for temporary ids, which are
            /// kept in the context's list.
            /// </summary>
            public bool Save(eSubPopulationSaveMethod method)
            {
                if ((Context?.SyvonixVistaCtrl == null) || (Context.Survey == null) || (Context.User == null))
                {
                    SetException(new CouldNotSaveIncompleteContextException(this), true);
                    return false;
                }

                // Captured before the base save, which may change Id. It is used at the end to
                // apply default sharing to newly created records.
                bool isNew = Id == 0;

                // For GUI items, the script column is regenerated from the current definition, so
                // the stored script always matches the conditions.
                if (Type == eSubPopulationType.GUI)
                {
                    MyDbObject[Table.SubPopulations.Type].Value = 1;
                    MyDbObject[Table.SubPopulations.Script].Value = ToScript();
                }

                MyDbObject[Table.SubPopulations.Version].Value = LastVersion;

                if (method != eSubPopulationSaveMethod.Temporary)
                {
                    // Promoting a temporary item clears its id, so the database stores it as a new
                    // record.
                    if ((Id <= FirstTempSubpopulationId) && (method == eSubPopulationSaveMethod.TemporaryToPermanent))
                    {
                        MyDbObject[Table.SubPopulations.Id].Value = 0;
                    }

                    // A temporary id saved with Implicit or another non-Temporary method skips the
                    // database and goes to the temporary engine branch below.
                    if (Id >= 0)
                    {
                        if (!base.Save())
                        {
                            return false;
                        }
                    }
                }

                DorreVan.SubPopulation sp = ToAVSSubPopulation();
                int spId;
                // Example: Id 0 with Implicit: the base save runs, then ReloadSubPopulationAtomic
                // is called. Id -10003 with Implicit: there is no database write, and
                // CreateTemporarySubPopulation is called.
                if ((method == eSubPopulationSaveMethod.Temporary) || (Id <= FirstTempSubpopulationId))
                {
                    spId = Context.SyvonixVistaCtrl.CreateTemporarySubPopulation(sp);
                }
                else
                {
                    spId = Context.SyvonixVistaCtrl.ReloadSubPopulationAtomic(Context.Survey.Id, sp);
                }

                // Results from -9999 to -1 are errors. A returned 0 is accepted here.
                if ((spId > FirstTempSubpopulationId) && (spId < 0))
                {
                    SetException(new SyvonixVistaCtrlCouldNotSaveException(this, spId), true);
                    return false;
                }

                // A temporary id replaces the current Id. Any existing list entry with that id is
                // removed before this object is added, so the context holds one entry per
                // temporary id.
                if (spId <= FirstTempSubpopulationId)
                {
                    MyDbObject[Table.SubPopulations.Id].Value = spId;

                    foreach (ISubPopulation subPopulation in Context.TemporarySubPopulations)
                    {
                        if (subPopulation.Id != spId) continue;
                        Context.TemporarySubPopulations.Remove(subPopulation);
                        break;
                    }

                    Context.TemporarySubPopulations.Add(this);

                    return true;
                }

                // Default sharing is saved only for records that were new and now have a positive
                // database id.
                if ((Id > 0) & isNew)
                {
                    IUserSharingBaseCollection sharing = UserSharingFactory.GetDefaultSharingCollection(Context).ToCollectionBase();
                    SaveSharing(sharing);
                }

                return true;
            }

            /// <summary>
            /// Asks the engine which interviews match, running the raw Script or the GUI-generated
            /// script. Unlike ToScript, no header is added to a raw Script. A non-zero error code
            /// records an exception and returns null.
            /// </summary>
            public object[] ToBooleanInterviews()
            {
                if (Context?.SyvonixVistaCtrl == null)
                {
                    SetException(new IncompleteContextException("Could not obtain interviews"), true);
                    return null;
                }
                string script = Script;
                if (Type == eSubPopulationType.GUI)
                {
                    script = GUIDefinition.ToScript();
                }

                object variableNames;

                object errorCode, firstUnused, secondUnused, interviews;
                Context.SyvonixVistaCtrl.RunScript(script, out variableNames, out errorCode, out firstUnused, out secondUnused, out interviews);

                if ((errorCode != null) && ((int)errorCode != 0))
                {
                    SetException(new SyvonixVistaCtrlException((int)errorCode, "Could not run the sub-population script"), true);
                    return null;
                }

                return (object[])interviews;
            }

            /// <summary>
            /// Engine-ready script. A raw Script without a script header, searched
            /// case-insensitively, gets the script-mode header added. For GUI items, the
            /// definition's own script is returned, and it already carries its header.
            /// </summary>
            public string ToScript()
            {
                string script;

                if (Type == eSubPopulationType.Script)
                {
                    script = Script;
                    if (script.IndexOf("'#askiascript -", StringComparison.OrdinalIgnoreCase) == -1)
                    {
                        script = "'#askiascript -script -v2.0\r\n" + script;
                    }
                }
                else
                {
                    script = GUIDefinition.ToScript();
                }
                return script;
            }

            /// <summary>
            /// Copies this sub-population into the adaptor's target survey and writes progress to
            /// the report. Question keys or script text are translated for that survey. The result
            /// is null if the target is undefined or a translation or save fails.
            /// </summary>
            public ISubPopulation CopyTo(ISyvonixScriptAdapator adaptor, IPortfolioReport report)
            {
                if ((adaptor.TargetContext?.Survey == null))
                {
                    SetException(new CouldNotCopyTargetSurveyUndefinedException(this), true);
                    report.AppendTitle("Copy of the sub-population error");
                    report.Append(LastException.Message);
                    return null;
                }

                report.AppendTitle("Copy the sub-population '" + Name + "' in the survey '" + adaptor.TargetContext.Survey.Name + "'...");

                // Starts from an empty composite, so the id, creator and condition columns not
                // copied below keep their defaults. Its Id stays 0, so the copy is saved as a new
                // record.
                DbObjectComposite mando = new DbObjectComposite(Context, Table.SubPopulations, (IDataReader)null);
                mando[Table.SubPopulations.Name].Value = Name;
                mando[Table.SubPopulations.Type].Value =
                MyDbObject[Table.SubPopulations.Type].Value;
                mando[Table.SubPopulations.Logic12].Value =
                    MyDbObject[Table.SubPopulations.Logic12].Value;
                mando[Table.SubPopulations.Logic34].Value =
                    MyDbObject[Table.SubPopulations.Logic34].Value;
                mando[Table.SubPopulations.Logic14].Value =
                    MyDbObject[Table.SubPopulations.Logic14].Value;
                mando["ApplyTo"].Value =
                    MyDbObject["ApplyTo"].Value;
                mando[Table.SubPopulations.Description].Value =
                    MyDbObject[Table.SubPopulations.Description].Value;
                mando[Table.SubPopulations.Version].Value =
                    MyDbObject[Table.SubPopulations.Version].Value;
                mando[Table.SubPopulations.SurveyId].Value = adaptor.TargetContext.Survey.Id;

                // Same object as mando under a second name; writes through either reach the same
                // composite.
                DbObjectComposite spDbObj = mando;

                // GUI copies translate each non-empty question key. The first key that fails to
                // translate aborts the copy. The script is not copied, because Save regenerates it
                // from the conditions for GUI items.
                if (Type == eSubPopulationType.GUI)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        string questionKey =
                            MyDbObject[
                                String.Format(Table.SubPopulations.Questionid, i + 1)].
                            ValueAsString;

                        if (questionKey != string.Empty)
                        {
                            string newQuestionKey = adaptor.ToTargetKey(questionKey);
                            if (newQuestionKey == string.Empty)
                            {
                                if (adaptor.LastException != null)
                                {
                                    report.Append("Error during the translation: " + adaptor.LastException.Message);
                                }
                                else
                                {
                                    report.Append("Unknown error during the translation");
                                }
                                return null;
                            }

                            spDbObj[String.Format(Table.SubPopulations.Questionid, i + 1)].Value =
                            newQuestionKey;
                        }

                        spDbObj[String.Format(Table.SubPopulations.ConditionType, i + 1)].Value =
                            MyDbObject[String.Format(Table.SubPopulations.ConditionType, i + 1)].Value;
                        spDbObj[String.Format(Table.SubPopulations.Values, i + 1)].Value =
                            MyDbObject[String.Format(Table.SubPopulations.Values, i + 1)].Value;
                    }
                }
                else
                {
                    // Script copies translate the whole script. An empty result is treated as
                    // failure.
                    string newScript = adaptor.ToTargetSurvey(Script);
                    if (newScript == string.Empty)
                    {
                        if (adaptor.LastException != null)
                        {
                            report.Append("Error during the script translation: " + adaptor.LastException.Message);
                        }
                        else
                        {
                            report.Append("Unknown error during the script translation");
                        }
                        return null;
                    }

                    spDbObj[Table.SubPopulations.Script].Value = newScript;
                }

                ISubPopulation sp = new SubPopulation(adaptor.TargetContext, spDbObj);

                // Temporary and other negative-id sources are copied as temporary engine items.
                // Otherwise the copy goes through the normal database save.
                eSubPopulationSaveMethod method = eSubPopulationSaveMethod.Implicit;
                if (Id < 0)
                {
                    method = eSubPopulationSaveMethod.Temporary;
                }

                if (sp.Save(method))
                {
                    report.Append("Import of the sub-population '" + sp.Name + "' was sucessfully done");
                    return sp;
                }

                report.Append("Cannot save the sub-population '" + sp.Name + "'");
                if (sp.LastException != null)
                {
                    report.Append(sp.LastException.Message);
                }
                return null;
            }

            /// <summary>
            /// Saving requires that no same-named duplicate exists in this survey, that the user
            /// may edit the shared item, and that the base checks pass, in that order.
            /// </summary>
            protected override bool CanSave()
            {
                return !IsRiskOfDuplicate(SurveyId) && CanEditSharingItem(false) && base.CanSave();
            }

            protected override bool CanDelete()
            {
                return CanDeleteSharingItem(false) && base.CanDelete();
            }

            public override bool Save()
            {
                return Save(eSubPopulationSaveMethod.Implicit);
            }

            /// <summary>
            /// Writes the SubPopulation element with ID, name and Desc attributes, which is the
            /// form the loading-type LoadFromXml reads. The body is an HTML-encoded Script child or
            /// the GUI Logic element.
            /// </summary>
            public string ToXml()
            {
                var xml = new StringBuilder();

                xml.Append("<" + XmlSubPopulation);

                xml.Append(Converter.GetXmlAttribute(XmlId, Id));
                xml.Append(Converter.GetXmlAttribute(XmlName, Name));
                xml.Append(Converter.GetXmlAttribute(XmlDesc, Description));

                xml.Append(">");

                if (Type == eSubPopulationType.Script)
                {
                    xml.Append("<" + XmlScript + ">");
                    xml.Append(Converter.HTMLEncode(Script));
                    xml.Append("</" + XmlScript + ">");
                }
                else
                {
                    xml.Append(GUIDefinition.ToXml());
                }

                xml.Append("</" + XmlSubPopulation + ">");

                return xml.ToString();
            }

            public string ToJSON(ISyvonixScriptAdapator adaptor)
            {
                var sb = new JSONBuilder();

                sb.OpenObject();
                sb.Append("id", Id);
                sb.Append(XmlName, Name);

                // PortfolioLink sessions receive only id and name. Other sessions also get
                // description, md5, permissions and, when an adaptor is given, the beautified
                // script.
                if ((Context != null) && (Context.Authentication == AuthenticationType.PortfolioLink))
                {
                    sb.CloseObject();
                    return sb.ToString();
                }

                sb.Append("description", Description);
                sb.Append("md5", GetMd5());
                sb.Append("permission", GetPermission(false));
                sb.Append("resharing", GetResharingPermission(false));

                if (adaptor != null)
                {
                    sb.Append("definition",
                        adaptor.Beautify(ToScript()));
                }

                sb.CloseObject();

                return sb.ToString();
            }

            /// <summary>
            /// Converts this object into the engine's structure. The script comes from ToScript, so
            /// GUI items send their generated script.
            /// </summary>
            public DorreVan.SubPopulation ToAVSSubPopulation()
            {
                int ownerId = CreatedBy;

                // With no creator on the object, the owner is loaded from the CreatedBy column
                // when it is non-zero; otherwise the current context user is taken as owner.
                if (ownerId == 0)
                {
                    IUser owner = MyDbObject[Table.SubPopulations.CreatedBy].ValueAsInt != 0 ?
                       UserFactory.GetUser(Context, MyDbObject[Table.SubPopulations.CreatedBy].ValueAsInt) : Context.User;

                    ownerId = owner.Id;
                }

                DorreVan.SubPopulation sp = new DorreVan.SubPopulation
                {
                    lId = Id,
                    strName = Name,
                    strDescription = Description,
                    nType = 1,
                    lOwnerId = ownerId,
                    nApplyTo = (short)ApplyTo,
                    strScript = ToScript()
                };
                return sp;
            }

            public string ToJSON(bool verbose)
            {
                ISyvonixScriptAdapator adaptor = null;

                if (verbose)
                {
                    adaptor = SyvonixScriptAdaptorFactory.GetAdaptor(Context);
                }

                return ToJSON(adaptor);
            }

            public string ToJSON()
            {
                return ToJSON(false);
            }

            #region Sharings

            public IUserSharingCollection GetSharings()
            {
                return base.GetSharings(false);
            }

            public bool SaveSharing(IUserSharingBaseCollection collection)
            {
                return base.SaveSharing(collection, false);
            }

            public bool DeleteSharing(IUserSharingBaseCollection collection)
            {
                return base.DeleteSharing(collection, false);
            }

            #endregion
        }

        #endregion

        #region Nested type: SubPopulationCollection

        /// <summary>
        /// List of sub-populations. When it loads, the 'All interviews' item is placed first unless
        /// a portfolio link excludes it.
        /// </summary>
        [Serializable]
        sealed class SubPopulationCollection : BasicListBase<ISubPopulation>, ISubPopulationCollection
        {
            public const string XmlDefinition = "SubPopulations";

            readonly IContext _context;

            /// <summary>
            /// Nothing is loaded when load is false or the context lacks a user or survey.
            /// PortfolioLink authentication overrides the all flag.
            /// </summary>
            public SubPopulationCollection(IContext context, bool load = true, bool all = false)
            {
                _context = context;

                if (!load || (_context == null) || (_context.User == null) || (_context.Survey == null))
                    return;

                if (_context.Authentication == AuthenticationType.PortfolioLink)
                {
                    LoadPortfolioLinks();
                }
                else
                {
                    if (all)
                    {
                        LoadAll();
                    }
                    else
                    {
                        LoadUserCollection();
                    }
                }
            }

            /// <summary>
            /// Every non-deleted sub-population of the survey, ordered by name, with no creator or
            /// sharing filter.
            /// </summary>
            private void LoadAll()
            {
                var sqlQuery =
                "SELECT * FROM " + Table.SubPopulations.TableName + " WHERE " + Table.SubPopulations.SurveyId +
                "=" + _context.Survey.Id + " AND " + Table.SubPopulations.IsDeleted +
                "=0 ORDER BY " + Table.SubPopulations.Name;

                InitCollection(sqlQuery);
            }

            private void LoadUserCollection()
            {
                string sqlQuery = GetSQLQueryForCollection(_context, "*", " ORDER BY ##fieldName##");
                InitCollection(sqlQuery);
            }

            /// <summary>
            /// What a portfolio link may see depends on its sub-population visibility. None gives
            /// an empty list, AllOrQuestions gives the user's own collection, and
            /// SpecifiedOrProfiles gives only the listed ids. Any other visibility also leaves the
            /// list empty.
            /// </summary>
            private void LoadPortfolioLinks()
            {
                if (_context.PortfolioLink == null ||
                    _context.PortfolioLink.SubPopulationEntity.Visibility == ePortfolioLinkEntityVisibility.None)
                {
                    return;
                }

                if (_context.PortfolioLink.SubPopulationEntity.Visibility == ePortfolioLinkEntityVisibility.AllOrQuestions)
                {
                    LoadUserCollection();
                    return;
                }

                if (_context.PortfolioLink.SubPopulationEntity.Visibility != ePortfolioLinkEntityVisibility.SpecifiedOrProfiles)
                    return;

                bool addDefault = false;
                string spIdsList = "";
                // Ids equal to -9999 are dropped. AllInterviewsId only requests the default item.
                // For example, {-1, 4, 7} gives the list "4,7" with the default added.
                foreach (int allowedId in from allowedId in _context.PortfolioLink.SubPopulationEntity.AllowedIds where allowedId != -9999 select allowedId)
                {
                    if (allowedId == AllInterviewsId)
                    {
                        addDefault = true;
                        continue;
                    }

                    if (spIdsList != "") spIdsList += ",";
                    spIdsList += allowedId.ToString(CultureInfo.InvariantCulture);
                }

                // With no real ids, the default item is added when requested and no query runs, so
                // {-1} yields only 'All interviews'.
                if (spIdsList == "")
                {
                    if (addDefault)
                    {
                        Add(new SubPopulationDefault(_context));
                    }
                    return;
                }

                string sqlQuery = "SELECT * FROM " + Table.SubPopulations.TableName + " WHERE " +
                                   Table.SubPopulations.SurveyId + "=" + _context.Survey.Id +
                                   " AND " + Table.SubPopulations.Id + " IN (" +
                                   spIdsList + ")  AND " + Table.SubPopulations.IsDeleted + "=0 ORDER BY " +
                                   Table.SubPopulations.Name;

                InitCollection(sqlQuery, addDefault);
            }

            /// <summary>
            /// Adds the default item first when asked, then one SubPopulation per row, in the
            /// query's order.
            /// </summary>
            private void InitCollection(string sqlQuery, bool addDefault = true)
            {
                if (addDefault)
                {
                    Add(new SubPopulationDefault(_context));
                }

                Query query = QueryFactory.GetQuery();
                IDataReader reader = query.GetReader(sqlQuery);

                while (reader.Read())
                {
                    Add(new SubPopulation(_context,
                        new DbObjectComposite(_context, Table.SubPopulations, reader)));
                }
                reader.Close();
            }
            #region ISubPopulationCollection Members

            /// <summary>
            /// Wraps each member's XML in a SubPopulations element, in list order. The default item
            /// adds nothing, because its ToXml is empty.
            /// </summary>
            public string ToXml()
            {
                var sb = new StringBuilder();

                sb.Append("<" + XmlDefinition + ">");

                IEnumerator<ISubPopulation> enumerator = GetEnumerator();
                while (enumerator.MoveNext())
                {
                    sb.Append(enumerator.Current.ToXml());
                }

                sb.Append("</" + XmlDefinition + ">");

                return sb.ToString();
            }

            /// <summary>
            /// Appends each member's JSON to one builder in list order, using the same adaptor for
            /// all of them.
            /// </summary>
            public string ToJSON(ISyvonixScriptAdapator adaptor)
            {
                var sb = new JSONBuilder();

                foreach (ISubPopulation subpopulation in this)
                {
                    sb.Append(subpopulation.ToJSON(adaptor));
                }

                return sb.ToString();
            }

            public string ToJSON(bool verbose)
            {
                ISyvonixScriptAdapator adaptor = null;

                if (verbose)
                {
                    adaptor = SyvonixScriptAdaptorFactory.GetAdaptor(_context);
                }

                return ToJSON(adaptor);
            }

            public string ToJSON()
            {
                return ToJSON(false);
            }
            #endregion
        }

        #endregion
    }
}
