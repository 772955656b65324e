/*
 * Converts survey questions and their nested responses between XmlNode trees and XML strings, in
 * two XML layouts that the public enum names Version53 and Version52. Reading goes from
 * GetCollection to GetObject for each child, then to GetResponse, which recurses for response
 * children. Objects come from QuestionFactory, using the context the transformer was built with. A
 * rejected node makes each level return null at once, and the reason is kept in that transformer's
 * LastException. Writing runs the matching GetXml overloads down the tree the same way, building
 * attribute text by hand, and GetTransformer picks which private class the caller gets.
 */
using System;
using System.Security;
using System.Text;
using System.Xml;
using VelsaTix.Core;
using Converter = MelveZo.Converter;
using MathUsefull = MelveZo.MathUsefull;

namespace VelsaTix.Survey
{
	/// <summary>
    /// Factory for both Question Transformer.<BR />
    /// You can choose for a specific version of the software.
	/// </summary>
    public static class QuestionTransformerFactory
    {
        #region Question Transformer for Vista 5.3

        /// <summary>
        /// Transformer for the layout with a "root" collection, "q" questions and "r" responses
        /// nested to any depth. Both reading and writing handle response children. The same
        /// instance serves as IQuestionTransformer and, through the explicit method further down,
        /// as IObjectTransformer&lt;IResponse&gt;.
        /// </summary>
        private class QuestionTransformer : IQuestionTransformer
        {
            #region Constans for Question
            /// <summary>
            /// Tag and attribute names for question elements; GetObject and GetXml(IQuestion) must
            /// use the same constant for a value to survive a write followed by a read.
            /// </summary>
            private const string XML_NAME_QUESTION_COLLECTION = "root";
            private const string XML_NAME_QUESTION = "q";
            private const string XML_ATT_KEY = "k";
            private const string XML_ATT_TYPE = "t";
            private const string XML_ATT_ISROOT = "p";
            private const string XML_ATT_SHORTCAPTION = "c";
            private const string XML_ATT_SHORTCUT = "sc";
            private const string XML_ATT_LONGCAPTION = "lc";
            private const string XML_ATT_PACKAGE = "pck";
            private const string XML_ATT_LOOP_LEVEL = "lL";
            private const string XML_ATT_QUESTION_IN_LEVEL = "inL";
            private const string XML_ATT_ALTERNATIVE_XML_SOURCE = "altSrc";
            private const string XML_ATT_USER_ID = "uId";
            private const string XML_ATT_CALCULATED_QUESTION_ID = "vId";
            private const string XML_ATT_HIERARCHICAL_LEVEL_KEY = "hlk";
            private const string XML_ATT_WAS_RENAMED = "rn";
            #endregion

            #region Constants for Response
            /// <summary>
            /// The response group reuses letters from the question group: "k" and "c" mean entry
            /// code and caption here, and GetResponse reads its type through the question constant
            /// XML_ATT_TYPE.
            /// </summary>
            private const string XML_NAME_RESPONSE = "r";
            private const string XML_ATT_ENTRY_CODE = "k";
            private const string XML_ATT_CAPTION = "c";
            private const string XML_ATT_ISSELECTED = "on";
            private const string XML_ATT_SCRIPT = "s";
            private const string XML_ATT_BASE_TYPE = "bt";
            #endregion

            /// <summary>
            /// Set only when a parse step rejects a node and never cleared on success, so it is
            /// meaningful only right after a method returned null; each failure on this instance
            /// overwrites the previous one.
            /// </summary>
            private Exception _mMyLastException;
            private readonly IContext _context;

            /// <summary>
            /// The context is used to create questions, responses and collections through
            /// QuestionFactory and to clean response captions.
            /// </summary>
            public QuestionTransformer(IContext context)
            {
                _context = context;
            }
            
            #region IQuestionTransformer Members


            /// <summary>
            /// Exposes the error kept by the last failed GetCollection, GetObject or GetResponse
            /// call on this instance.
            /// </summary>
            public Exception LastException
            {
                get { return _mMyLastException; }
            }

            /// <summary>
            /// Read a XML Node and its childs in order to create a Question Collection.
            /// </summary>
            /// <param name="node">Node of XML that represents a Question Collection</param>
            /// <returns>The IQuestionCollection object or null if an exception occur
            /// (The property LastException can then be read).</returns>
            public IQuestionCollection GetCollection(XmlNode node)
            {
                // The collection tag is compared after lowering its case, so "Root" is accepted
                // here, while question and response tags below must match exactly.
                if (node.Name.ToLower() != XML_NAME_QUESTION_COLLECTION)
                {
                    _mMyLastException = new Exception("Incorrect tag name of collection of questions");
                    return null;
                }

                // A node with no children gives an empty collection, not null.
                IQuestionCollection myResult = QuestionFactory.GetCollection(_context);
                // Every child node goes to GetObject, including text, comment or kept whitespace
                // nodes; their names, such as "#text", are rejected there, so any such child fails
                // the whole collection.
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    IQuestion myQuestion = GetObject(node.ChildNodes[i]);
                    // The partly filled collection is dropped; LastException already holds the
                    // error from the question or one of its responses.
                    if (myQuestion == null)
                        return null;
                    myResult.Add(myQuestion);
                }
                return myResult;
            }

            /// <summary>
            /// Convert a IQuestionCollection object to a XML string.
            /// </summary>
            /// <param name="objects">Input which must be converted in string</param>
            /// <returns>
            /// The string is the XML source of the IQuestionCollection
            /// </returns>

            public string GetXml(IQuestionCollection objects)
            {
                StringBuilder myResult = new StringBuilder();
                // Written as a literal equal to XML_NAME_QUESTION_COLLECTION, so the output of
                // this method is accepted again by GetCollection.
                myResult.Append("<root>");
                foreach (IQuestion myQuestion in objects)
                {
                    myResult.Append(GetXml(myQuestion));
                }
                myResult.Append("</root>");
                return myResult.ToString();
            }

            /// <summary>
            /// Read a XML Node and its childs in order to create a Question object.
            /// </summary>
            /// <param name="node">Node of XML that represents a Question</param>
            /// <returns>The IQuestion object or null if an exception occur
            /// (The property LastException can then be read).
            /// </returns>
            public IQuestion GetObject(XmlNode node)
            {
                // The question tag is compared case-sensitively, so only "q" passes.
                if (node.Name != XML_NAME_QUESTION)
                {
                    _mMyLastException = new Exception("Incorrect tag name of question");
                    return null;
                }

                // Each attribute below is optional; an absent one leaves whatever value the
                // factory-created question starts with.
                IQuestion result = QuestionFactory.GetQuestion(_context);

                XmlAttributeCollection atts = node.Attributes;
                if (atts[XML_ATT_KEY] != null)
                    result.Key = atts[XML_ATT_KEY].Value;

                if (atts[XML_ATT_TYPE] != null)
                    result.Type = (eQuestionType)Converter.ToInt(atts[XML_ATT_TYPE].Value);

                if (atts[XML_ATT_SHORTCUT] != null)
                    result.Shortcut = atts[XML_ATT_SHORTCUT].Value;
                                
                if (atts[XML_ATT_SHORTCAPTION] != null)
                    result.ShortCaption = atts[XML_ATT_SHORTCAPTION].Value;

                if (atts[XML_ATT_LONGCAPTION] != null)
                    result.LongCaption = atts[XML_ATT_LONGCAPTION].Value;
               
                if (atts[XML_ATT_PACKAGE] != null)
                    result.RemoveInPackage = atts[XML_ATT_PACKAGE].Value;

                if (atts[XML_ATT_LOOP_LEVEL] != null)
                    result.Level = Converter.ToInt(atts[XML_ATT_LOOP_LEVEL].Value);

                if (atts[XML_ATT_QUESTION_IN_LEVEL] != null)
                    result.QuestionsInLoop = atts[XML_ATT_QUESTION_IN_LEVEL].Value;

                // Read the responses
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    XmlNode childNode = node.ChildNodes[i];
                    if (childNode.Name == XML_NAME_RESPONSE)
                    {
                        IResponse myResponse = GetResponse(childNode);
                        // A failing response aborts the question, which in turn aborts
                        // GetCollection.
                        if (myResponse == null)
                            return null;
                        result.Responses.Add(myResponse);
                    }
                }
                return result;
            }

            /// <summary>
            /// Convert a IQuestion object to a XML string
            /// </summary>
            /// <param name="Object">Input which must be converted in string</param>
            /// <returns>
            /// The string is the XML source of the IQuestion
            /// </returns>
            public string GetXml(IQuestion Object)
            {
                // A question counts as a container when it has sub-questions; this only adds
                // p="1", and the sub-questions themselves are not written by this method.
                bool isQuestionnaire = Object.SubQuestions.Count > 0;

                string shortCut = Converter.RemoveHTML(Object.Shortcut, false);
                string shortCaption = Converter.RemoveHTML(Object.ShortCaption, false);
                string longCaption = Converter.RemoveHTML(Object.LongCaption, false);

                // After HTML is stripped, an empty caption falls back to the shortcut: a question
                // with Shortcut "Q1" whose captions strip to empty is written with sc="Q1" c="Q1"
                // lc="Q1".
                if (shortCaption == string.Empty)
                {
                    shortCaption = shortCut;
                }
                if (longCaption == string.Empty)
                {
                    longCaption = shortCut;
                }

                string result = "<" + XML_NAME_QUESTION + " ";
                // The key attribute is filled from UniqueIdentifier, whereas GetObject stores the
                // same attribute into Key.
                result += XML_ATT_KEY + "=\"" + Object.UniqueIdentifier + "\" ";
                result += XML_ATT_TYPE + "=\"" + ((int)Object.Type).ToString() + "\" ";
                // SecurityElement.Escape replaces <, >, &, quote and apostrophe with XML entities,
                // so these three free-text values stay inside their quoted attributes.
                result += XML_ATT_SHORTCUT + "=\"" + SecurityElement.Escape(shortCut) + "\" ";
                result += XML_ATT_SHORTCAPTION + "=\"" + SecurityElement.Escape(shortCaption) + "\" ";
                result += XML_ATT_LONGCAPTION + "=\"" + SecurityElement.Escape(longCaption) + "\" ";
                if (isQuestionnaire)
                    result += XML_ATT_ISROOT + "=\"1\" ";
                // Optional attributes are written only when they are not empty or zero, and
                // GetObject leaves such properties untouched when the attribute is absent.
                if (Object.RemoveInPackage != string.Empty)
                    result += XML_ATT_PACKAGE + "=\"" + Object.RemoveInPackage + "\" ";
                if (Object.Level != 0)
                    result += XML_ATT_LOOP_LEVEL + "=\"" + Object.Level.ToString() + "\" ";
                if (Object.QuestionsInLoop != string.Empty)
                    result += XML_ATT_QUESTION_IN_LEVEL + "=\"" + Object.QuestionsInLoop + "\" ";
                // The calculated question's id and its creator are written as vId and uId;
                // GetObject reads neither of these, nor p or rn, back.
                if (Object.CalculatedQuestion != null)
                {
                    result += XML_ATT_CALCULATED_QUESTION_ID + "=\"" + Object.CalculatedQuestion.Id.ToString() + "\" ";
                    result += XML_ATT_USER_ID + "=\"" + Object.CalculatedQuestion.CreatedBy.ToString() + "\" ";
                }

                // rn="1" only marks that Caption holds a value; the caption text itself is not
                // written.
                if (!string.IsNullOrEmpty(Object.Caption))
                {
                    result += XML_ATT_WAS_RENAMED +"=\"1\" ";
                }
                // A question without responses becomes a self-closing element; otherwise each
                // response is nested inside it, each possibly with its own nested responses.
                if (Object.Responses.Count > 0)
                {
                    result += ">";
                    foreach (IResponse response in Object.Responses)
                        result += GetXml(response);
                    result += "</" + XML_NAME_QUESTION + ">";
                }
                else
                    result += "/>";
                return result;
            }

            #endregion

            #region IResponseTransformer Members


            /// <summary>
            /// Read a XML Node and its childs in order to create a Response object.
            /// </summary>
            /// <param name="Node">Node of XML that represents a Response</param>
            /// <returns>The IResponse object or null if an exception occur
            /// (The property LastException can then be read).
            /// </returns>
            public IResponse GetResponse(XmlNode Node)
            {
                // Response tags must be exactly "r".
                if (Node.Name != XML_NAME_RESPONSE )
                {
                    _mMyLastException = new Exception("Incorrect tag name of response");
                    return null;
                }

                IResponse myResult = QuestionFactory.GetResponse(_context);

                XmlAttributeCollection atts = Node.Attributes;
                // "k" here is the entry code, the same letter that carries the key on questions.
                if (atts[XML_ATT_ENTRY_CODE] != null)
                    myResult.EntryCode = atts[XML_ATT_ENTRY_CODE].Value;

                if (atts[XML_ATT_TYPE] != null)
                    myResult.Type = (eResponseType)Converter.ToInt(atts[XML_ATT_TYPE].Value);

                // The caption goes through the context's CleanCaption before being stored, while
                // question captions are stored as read.
                if (atts[XML_ATT_CAPTION] != null)
                    myResult.Caption = _context.CleanCaption(atts[XML_ATT_CAPTION].Value);

                // An absent "on" leaves IsSelected at the response's initial value;
                // GetXml(IResponse) writes on="0" only for unselected responses and omits it
                // otherwise.
                if (atts[XML_ATT_ISSELECTED] != null)
                    myResult.IsSelected = Converter.ToBoolean((atts[XML_ATT_ISSELECTED].Value ));

                if (atts[XML_ATT_SCRIPT] != null)
                    myResult.Script = atts[XML_ATT_SCRIPT].Value;

                if (atts[XML_ATT_BASE_TYPE] != null)
                    myResult.BaseType = (eResponseBaseType)Converter.ToInt(atts[XML_ATT_BASE_TYPE].Value);

                // Read the sub responses
                for (int i = 0; i < Node.ChildNodes.Count; i++)
                {
                    XmlNode childNode = Node.ChildNodes[i];
                    if (childNode.Name == XML_NAME_RESPONSE)
                    {
                        IResponse subResponse = GetResponse(childNode);
                        if (subResponse == null)
                            return null;
                        myResult.Responses.Add(subResponse);
                    }
                }

                return myResult;
            }

            /// <summary>
            /// GetObject(XmlNode) is already taken by the public method returning IQuestion, and C#
            /// cannot overload on return type alone, so the response version is implemented
            /// explicitly and is reachable only through an IObjectTransformer&lt;IResponse&gt;
            /// reference.
            /// </summary>
            IResponse IObjectTransformer<IResponse>.GetObject(XmlNode node)
            {
                return GetResponse(node);
            }

            /// <summary>
            /// Convert a IResponse object to a XML string
            /// </summary>
            /// <param name="Object">Input which must be converted in string</param>
            /// <returns>
            /// The string is the XML source of the IResponse
            /// </returns>
            public string GetXml(IResponse Object)
            {
                // Decides both the p="1" marker and whether the element gets a body or closes with
                // "/>".
                bool hasSubResponses = Object.Responses.Count > 0; 
                	
                StringBuilder myResult = new StringBuilder();
                myResult.Append("<" + XML_NAME_RESPONSE);
                myResult.Append(Converter.GetXmlAttribute(XML_ATT_ENTRY_CODE, Object.EntryCode));
                myResult.Append(Converter.GetXmlAttribute(XML_ATT_CAPTION, Converter.RemoveHTML(Object.Caption, false)));
                if (hasSubResponses)
                    myResult.Append(Converter.GetXmlAttribute("p", 1));
                // Only the unselected state is recorded, as on="0"; a selected response carries no
                // "on" attribute.
                if (!Object.IsSelected)
                    myResult.Append(Converter.GetXmlAttribute(XML_ATT_ISSELECTED, 0));
                if (Object.Script != string.Empty)
                    myResult.Append(Converter.GetXmlAttribute(XML_ATT_SCRIPT, Object.Script));
                // The base type is written as its integer value only when it is not Default, and
                // GetResponse reads it back from "bt".
                if (Object.BaseType != eResponseBaseType.Default)
                    myResult.Append(Converter.GetXmlAttribute(XML_ATT_BASE_TYPE, (int)Object.BaseType));

                if (Object.Responses.Count > 0)
                {
                    myResult.Append(">");
                    foreach (IResponse obj in Object.Responses)
                    {
                        myResult.Append(GetXml(obj));
                    }
                    myResult.Append("</" + XML_NAME_RESPONSE + ">");
                }
                else
                {
                    myResult.Append("/>");
                }
                return myResult.ToString();
            }

            #endregion
        }

        #endregion

        #region Question Transformer for Vista 5.2
        /// <summary>
        /// Transformer for the layout with a "tree" collection whose questions are "item" or "q"
        /// elements and whose responses are "item" or "r" elements. It reads nested responses, but
        /// it writes questions without response children and responses without sub-responses.
        /// </summary>
        private class QuestionTransformerFrom52 : IQuestionTransformer
        {
            #region Constans for Question
            /// <summary>
            /// Questions and responses share the tag "item", so what a node is depends only on its
            /// position: a child of the collection is read as a question, a child of a question or
            /// response as a response.
            /// </summary>
            private const string XML_NAME_QUESTION_COLLECTION = "tree";
            private const string XML_NAME_QUESTION = "item";
            private const string XML_NAME_QUESTION_FROM_TREE = "q";
            /// <summary>
            /// Although listed with the question constants, "id" is also the response id, and "rid"
            /// below carries both the question key and the response entry code.
            /// </summary>
            private const string XML_ATT_ID = "id";
            private const string XML_ATT_KEY = "rid";
            private const string XML_ATT_TYPE = "t";
            private const string XML_ATT_ISROOT = "cont";
            private const string XML_ATT_SHORTCAPTION = "c";
            private const string XML_ATT_SHORTCUT = "sc";
            private const string XML_ATT_LONGCAPTION = "lc";
            private const string XML_ATT_PACKAGE = "PackRI";
            private const string XML_ATT_LOOP_LEVEL = "lL";
            private const string XML_ATT_QUESTION_IN_LEVEL = "inL";
            private const string XML_ATT_ALTERNATIVE_XML_SOURCE = "defExtXml";
            #endregion

            #region Constants for Response
            private const string XML_NAME_RESPONSE = "item";
            private const string XML_NAME_RESPONSE_FROM_TREE = "r";
            private const string XML_ATT_ENTRY_CODE = "rid";
            private const string XML_ATT_CAPTION = "c";
            private const string XML_ATT_ISSELECTED = "isC";
            private const string XML_ATT_LSWU = "LSWU";
            private const string XML_ATT_COEFFICIENT = "coeff";
            private const string XML_ATT_ISSORT = "isS";
            private const string XML_ATT_SCRIPT = "s";
            #endregion

            /// <summary>
            /// Same rule as in the other transformer: set only on a failed parse, never reset.
            /// </summary>
            private Exception _mMyLastException;
            private readonly IContext _context;

            public QuestionTransformerFrom52(IContext context)
            {
                _context = context;
            }

            #region IQuestionTransformer Members


            public Exception LastException
            {
                get { return _mMyLastException; }
            }

            /// <summary>
            /// Read a XML Node and its childs in order to create a Question Collection.
            /// </summary>
            /// <param name="node">Node of XML that represents a Question Collection</param>
            /// <returns>The IQuestionCollection object or null if an exception occur
            /// (The property LastException can then be read).</returns>
            public IQuestionCollection GetCollection(XmlNode node)
            {
                // Same case-insensitive check as in the other transformer, here against "tree".
                if (node.Name.ToLower() != XML_NAME_QUESTION_COLLECTION)
                {
                    _mMyLastException = new Exception("Incorrect tag name of collection of questions");
                    return null;
                }

                IQuestionCollection myResult = QuestionFactory.GetCollection(_context);
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    // Each child must be "item" or "q"; any other child node, text included, ends
                    // the whole read with null.
                    IQuestion myQuestion = GetObject(node.ChildNodes[i]);
                    if (myQuestion == null)
                        return null;
                    myResult.Add(myQuestion);
                }
                return myResult;
            }

            /// <summary>
            /// Convert a IQuestionCollection object to a XML string.
            /// </summary>
            /// <param name="objects">Input which must be converted in string</param>
            /// <returns>
            /// The string is the XML source of the IQuestionCollection
            /// </returns>

            public string GetXml(IQuestionCollection objects)
            {
                StringBuilder myResult = new StringBuilder();
                myResult.Append("<" + XML_NAME_QUESTION_COLLECTION + ">");
                foreach (IQuestion myQuestion in objects)
                {
                    myResult.Append(GetXml(myQuestion));
                }
                myResult.Append("</" + XML_NAME_QUESTION_COLLECTION + ">");
                return myResult.ToString();
            }

            /// <summary>
            /// Read a XML Node and its childs in order to create a Question object.
            /// </summary>
            /// <param name="node">Node of XML that represents a Question</param>
            /// <returns>The IQuestion object or null if an exception occur
            /// (The property LastException can then be read).
            /// </returns>
            public IQuestion GetObject(XmlNode node)
            {
                // Either tag is accepted, so "item" and "q" question elements parse alike.
                if (node.Name != XML_NAME_QUESTION && node.Name != XML_NAME_QUESTION_FROM_TREE )
                {
                    _mMyLastException = new Exception("Incorrect tag name of question");
                    return null;
                }

                IQuestion result = QuestionFactory.GetQuestion(_context);

                XmlAttributeCollection atts = node.Attributes;
                // Only this layout carries a numeric question id; the other transformer has no id
                // attribute for questions.
                if (atts[XML_ATT_ID] != null)
                    result.Id = Converter.ToInt(atts[XML_ATT_ID].Value);

                if (atts[XML_ATT_KEY] != null)
                    result.Key = atts[XML_ATT_KEY].Value;

                if (atts[XML_ATT_TYPE] != null)
                    result.Type = (eQuestionType)Converter.ToInt(atts[XML_ATT_TYPE].Value);

                if (atts[XML_ATT_SHORTCUT] != null)
                    result.Shortcut = atts[XML_ATT_SHORTCUT].Value;

                if (atts[XML_ATT_SHORTCAPTION] != null)
                    result.ShortCaption = atts[XML_ATT_SHORTCAPTION].Value;

                if (atts[XML_ATT_LONGCAPTION] != null)
                    result.LongCaption = atts[XML_ATT_LONGCAPTION].Value;

                if (atts[XML_ATT_PACKAGE] != null)
                    result.RemoveInPackage = atts[XML_ATT_PACKAGE].Value;

                if (atts[XML_ATT_LOOP_LEVEL] != null)
                    result.Level = Converter.ToInt(atts[XML_ATT_LOOP_LEVEL].Value);

                if (atts[XML_ATT_QUESTION_IN_LEVEL] != null)
                    result.QuestionsInLoop = atts[XML_ATT_QUESTION_IN_LEVEL].Value;

                // Read the responses
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    XmlNode childNode = node.ChildNodes[i];
                    // Children named "item" or "r" are parsed as responses; other nodes are
                    // skipped.
                    if (childNode.Name == XML_NAME_RESPONSE  || childNode.Name == XML_NAME_RESPONSE_FROM_TREE )
                    {
                        IResponse myResponse = GetResponse(childNode);
                        if (myResponse == null)
                            return null;
                        result.Responses.Add(myResponse);
                    }
                }
                return result;
            }

            /// <summary>
            /// Convert a IQuestion object to a XML string
            /// </summary>
            /// <param name="Object">Input which must be converted in string</param>
            /// <returns>
            /// The string is the XML source of the IQuestion
            /// </returns>
            public string GetXml(IQuestion Object)
            {
                // The container flag and the caption fallback work as in the other transformer.
                bool isQuestionnaire = Object.SubQuestions.Count > 0;

                string shortCut = Converter.RemoveHTML(Object.Shortcut, false);
                string shortCaption = Converter.RemoveHTML(Object.ShortCaption, false);
                string longCaption = Converter.RemoveHTML(Object.LongCaption, false);

                if (shortCaption == string.Empty)
                {
                    shortCaption = shortCut;
                }
                if (longCaption == string.Empty)
                {
                    longCaption = shortCut;
                }

                // Unlike the other transformer, id, key (taken from Key rather than
                // UniqueIdentifier), cont and PackRI are always written, even when empty or zero,
                // with cont built from the container flag by Converter.ToInt.
                string result = "<" + XML_NAME_QUESTION + " ";
                result += XML_ATT_ID + "=\"" + Object.Id.ToString() + "\" ";
                result += XML_ATT_KEY + "=\"" + Object.Key + "\" ";
                result += XML_ATT_TYPE + "=\"" + ((int)Object.Type).ToString() + "\" ";
                result += XML_ATT_SHORTCUT + "=\"" + SecurityElement.Escape(shortCut) + "\" ";
                result += XML_ATT_SHORTCAPTION + "=\"" + SecurityElement.Escape(shortCaption) + "\" ";
                result += XML_ATT_LONGCAPTION + "=\"" + SecurityElement.Escape(longCaption) + "\" ";
                result += XML_ATT_ISROOT + "=\"" + Converter.ToInt(isQuestionnaire).ToString() + "\" ";
                result += XML_ATT_PACKAGE + "=\"" + Object.RemoveInPackage + "\" ";

                if (Object.Level != 0)
                    result += XML_ATT_LOOP_LEVEL + "=\"" + Object.Level.ToString() + "\" ";
                if (Object.QuestionsInLoop != string.Empty)
                    result += XML_ATT_QUESTION_IN_LEVEL + "=\"" + Object.QuestionsInLoop + "\" ";

                result += "/>";
                return result;
            }

            #endregion

            #region IResponseTransformer Members


            /// <summary>
            /// Read a XML Node and its childs in order to create a Response object.
            /// </summary>
            /// <param name="Node">Node of XML that represents a Response</param>
            /// <returns>The IResponse object or null if an exception occur
            /// (The property LastException can then be read).
            /// </returns>
            public IResponse GetResponse(XmlNode Node)
            {
                // Accepts "item" or "r".
                if (Node.Name != XML_NAME_RESPONSE && Node.Name != XML_NAME_RESPONSE_FROM_TREE) 
                {
                    _mMyLastException = new Exception("Incorrect tag name of response");
                    return null;
                }

                IResponse myResult = QuestionFactory.GetResponse(_context);

                XmlAttributeCollection atts = Node.Attributes;
                // A missing id attribute leaves sId empty, and it then goes through the same
                // checks as any other value.
                string sId = string.Empty;
                if (atts[XML_ATT_ID] != null)
                    sId = atts[XML_ATT_ID].Value;

                // The id must be numeric, either whole or as the last "~"-separated piece. If
                // IsNumber accepts "12", then "12" gives Id 12, and "a~b~12" splits into a, b and
                // 12 and also gives Id 12.
                if (MathUsefull.IsNumber(sId))
                {
                    myResult.Id = Converter.ToInt(sId);
                }
                else
                {
                    // A value without "~" splits into one piece, so a non-numeric id without a
                    // separator fails, as does one whose last piece is not numeric; both cases set
                    // LastException and return null.
                    string[] splittedId = sId.Split('~');
                    if (splittedId.Length > 1)
                    {
                        if (MathUsefull.IsNumber(splittedId[splittedId.Length - 1]))
                        {
                            myResult.Id = Converter.ToInt(splittedId[splittedId.Length - 1]);
                        }
                        else
                        {
                            _mMyLastException = new Exception("Cannot found the id of response");
                            return null;
                        }
                    }
                    else
                    {
                        _mMyLastException = new Exception("Cannot found the id of response");
                        return null;
                    }
                }

                if (atts[XML_ATT_ENTRY_CODE] != null)
                {
                    myResult.EntryCode = atts[XML_ATT_ENTRY_CODE].Value;
                }

                if (atts[XML_ATT_TYPE] != null)
                    myResult.Type = (eResponseType)Converter.ToInt(atts[XML_ATT_TYPE].Value);

                if (atts[XML_ATT_CAPTION] != null)
                    myResult.Caption = _context.CleanCaption(atts[XML_ATT_CAPTION].Value);

                if (atts[XML_ATT_ISSELECTED] != null)
                    myResult.IsSelected = Converter.ToBoolean((atts[XML_ATT_ISSELECTED].Value));

                // LSWU is handed to Properties.FromKey, the counterpart of the Properties.ToKey
                // call used when writing.
                if (atts[XML_ATT_LSWU] != null)
                    myResult.Properties.FromKey(atts[XML_ATT_LSWU].Value);

                if (atts[XML_ATT_ISSORT] != null)
                    myResult.Settings.AllowSort = Converter.ToBoolean(atts[XML_ATT_ISSORT].Value);

                if (atts[XML_ATT_SCRIPT] != null)
                    myResult.Script = atts[XML_ATT_SCRIPT].Value;

                // Read the sub responses
                for (int i = 0; i < Node.ChildNodes.Count; i++)
                {
                    // These two assignments run once per child node of any kind. A response
                    // element with any children, even just a text node, therefore ends up with
                    // EntryCode replaced by its numeric Id as text and Type set to Group,
                    // overriding the rid and t values read above. For Id 7 the entry code becomes
                    // "7".
                    myResult.EntryCode = myResult.Id.ToString();
                    myResult.Type = eResponseType.Group;
                    XmlNode childNode = Node.ChildNodes[i];
                    if (childNode.Name == XML_NAME_RESPONSE || childNode.Name == XML_NAME_RESPONSE_FROM_TREE)
                    {
                        IResponse subResponse = GetResponse(childNode);
                        if (subResponse == null)
                            return null;
                        myResult.Responses.Add(subResponse);
                    }
                }

                return myResult;
            }

            IResponse IObjectTransformer<IResponse>.GetObject(XmlNode node)
            {
                return GetResponse(node);
            }

            /// <summary>
            /// Convert a IResponse object to a XML string
            /// </summary>
            /// <param name="Object">Input which must be converted in string</param>
            /// <returns>
            /// The string is the XML source of the IResponse
            /// </returns>
            public string GetXml(IResponse Object)
            {
                // Fixed at false, so cont is always written from false for responses.
                bool hasSubResponses = false;

                string result = "<" + XML_NAME_RESPONSE + " ";
                result += XML_ATT_ID + "=\"" + Object.Id.ToString() + "\" ";
                result += XML_ATT_ENTRY_CODE + "=\"" + SecurityElement.Escape(Object.EntryCode) + "\" ";
                // The type is always written as -1, and coeff below always as "1"; neither comes
                // from the response.
                result += XML_ATT_TYPE + "=\"-1\" ";
                result += XML_ATT_CAPTION + "=\"" + SecurityElement.Escape(Converter.RemoveHTML(Object.Caption, false)) + "\" ";
                result += XML_ATT_ISROOT + "=\"" + Converter.ToInt(hasSubResponses).ToString() + "\" ";
                result += XML_ATT_ISSELECTED + "=\"" + Converter.ToInt(Object.IsSelected).ToString() + "\" ";
                result += XML_ATT_LSWU + "=\"" + Object.Properties.ToKey() + "\" ";
                result += XML_ATT_ISSORT + "=\"" + Converter.ToInt(Object.Settings.AllowSort).ToString() + "\" ";
                result += XML_ATT_COEFFICIENT + "=\"1\" ";
                // The script is encoded with Converter.HTMLEncode, while the entry code and
                // caption go through SecurityElement.Escape.
                result += XML_ATT_SCRIPT + "=\"" + Converter.HTMLEncode(Object.Script) + "\" ";
                result += "/>";
                return result;
            }

            #endregion
        }
        #endregion

        /// <summary>
        /// Selects the XML layout; the numbers mirror the version names, and LastVersion is an
        /// alias with the same value as Version53.
        /// </summary>
        public enum eQuestionTransformerVersion
        {
            Version53 = 53,
            Version52 = 52,
            LastVersion = Version53
        }

        /// <summary>
        /// Gets the Question Transformer of the last version of the software
        /// </summary>
        /// <returns>The correct IQuestionTransformer object</returns>
        public static IQuestionTransformer GetTransformer(IContext context)
        {
            // Always the newer layout, the same as asking for LastVersion.
            return new QuestionTransformer(context);
        }

        /// <summary>
        /// Gets the Question Transformer of a specific version of the software
        /// </summary>
        /// <param name="Version">The version of the software</param>
        /// <returns>The correct IQuestionTransformer object</returns>
        public static IQuestionTransformer GetTransformer(IContext context, eQuestionTransformerVersion Version)
        {
            // Version53 and LastVersion share the value 53, so passing either one takes this
            // branch.
            if (Version == eQuestionTransformerVersion.LastVersion)
            {
                return new QuestionTransformer(context);
            }
            if (Version == eQuestionTransformerVersion.Version52)
            {
                return new QuestionTransformerFrom52(context);
            }
            // Any other value, such as (eQuestionTransformerVersion)54, yields null, so callers
            // must check the result.
            return null;
        }
    }
}
