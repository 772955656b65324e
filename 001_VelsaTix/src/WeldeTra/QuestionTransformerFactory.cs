/*
 * Converts survey questions and their responses between XML and objects in two layouts: a compact
 * current layout and an older 5.2 layout that also carries numeric ids. The factory hands out one
 * of two private transformers, selected by the version enum. Each transformer parses downward from
 * a collection node through question nodes to nested response nodes, and serializes by
 * concatenating strings in the same order. Parsing stops at the first unexpected tag or unreadable
 * id, records an exception in that transformer's LastException and returns null. Every caller
 * above passes that null up, so one bad node discards the whole collection.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Xml;
using MelveZo;
using WeldeTra;

namespace WeldeTra
{
    /// <summary>
    /// Implements the question transformer factory
    /// </summary>
    public sealed class QuestionTransformerFactory
    {
        /// <summary>
        /// Gets the question transformer
        /// </summary>
        [CLSCompliant(false)]
        public static IQuestionTransformer GetTransformer()
        {
            // Always the current layout, the same result as passing LastVersion or Version53.
            return new QuestionTransformer();
        }

        /// <summary>
        /// Gets the question transformer for a specified version
        /// </summary>
        /// <param name="Version">The specified version</param>
        [CLSCompliant(false)]
        public static IQuestionTransformer GetTransformer(QuestionTransformerFactory.eQuestionTransformerVersion Version)
        {
            // Only the values 53 (Version53 or its alias LastVersion) and 52 produce a
            // transformer; any other number cast to the enum returns null, which the caller has to
            // test.
            if (Version == eQuestionTransformerVersion.LastVersion)
                return new QuestionTransformer();
            if (Version == eQuestionTransformerVersion.LastVersion)
                return new QuestionTransformer();
            else if (Version == eQuestionTransformerVersion.Version52)
                return new QuestionTransformerFrom52();
            return null;
        }

        /// <summary>
        /// Question tranformer for the latest version
        /// </summary>
        private class QuestionTransformer : IQuestionTransformer
        {
            /// <summary>
            /// Attribute and tag names of the current layout. The question key and the response
            /// entry code share "k", and GetResponse reads the entry code through XML_ATT_KEY, so
            /// either constant names the same attribute.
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
            private const string XML_NAME_RESPONSE = "r";
            private const string XML_ATT_ENTRY_CODE = "k";
            private const string XML_ATT_CAPTION = "c";
            private const string XML_ATT_ISSELECTED = "on";
            private const string XML_ATT_SCRIPT = "s";
            private const string XML_ATT_BASE_TYPE = "bt";

            #region IQuestionTransformer Members

            /// <summary>
            /// Set only when a parse fails and never cleared on success, so it describes the latest
            /// failure and is meaningful only right after a method has returned null.
            /// </summary>
            private Exception m_MyLastException;
            /// <summary>
            /// Gets the last exception
            /// </summary>
            public Exception LastException
            {
                get { return m_MyLastException; }
            }

            /// <summary>
            /// Gets a object collection from a xml stream
            /// </summary>
            /// <param name="node">The stream that conatins the data</param>
            public IQuestionCollection GetCollection(System.Xml.XmlNode node)
            {
                // Only the collection tag is compared in lower case, so ROOT or Root are accepted
                // here, while question and response tags must match exactly.
                if (node.Name.ToLower() != XML_NAME_QUESTION_COLLECTION)
                {
                    m_MyLastException = new Exception("Incorrect tag name of collection of questions");
                    return null;
                }
                IQuestionCollection MyQuestionList = QuestionFactory.GetCollection();
                // Every child node must be a q element. A child with another name, including
                // comment or whitespace nodes if the loaded document kept them, makes GetObject
                // fail and the whole collection come back null.
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    IQuestion MyQuestion = GetObject(node.ChildNodes[i]);
                    if (MyQuestion == null)
                        return null;
                    MyQuestionList.Add(MyQuestion);
                }
                return MyQuestionList;
            }

            /// <summary>
            /// Converts a object collection to a xml string 
            /// </summary>
            /// <param name="objects">The collection object</param>
            public string GetXml(IQuestionCollection objects)
            {
                // Writes a root element wrapping each question's element in enumeration order; an
                // empty collection gives an empty root element.
                StringBuilder XmlStream = new StringBuilder();
                XmlStream.Append("<" + XML_NAME_QUESTION_COLLECTION + ">");
                IEnumerator<IQuestion> MyEnumerator = objects.GetEnumerator();
                while (MyEnumerator.MoveNext())
                {
                    XmlStream.Append(GetXml(MyEnumerator.Current));
                }
                XmlStream.Append("</" + XML_NAME_QUESTION_COLLECTION + ">");
                return XmlStream.ToString();
            }

            /// <summary>
            /// Gets a object from a xml stream
            /// </summary>
            /// <param name="node">The xml stream that conatins the data</param>
            public IQuestion GetObject(System.Xml.XmlNode node)
            {
                if (node.Name != XML_NAME_QUESTION)
                {
                    m_MyLastException = new Exception("Incorrect tag name of question");
                    return null;
                }
                IQuestion MyQuestion = QuestionFactory.GetQuestion();

                XmlAttributeCollection MyXmlAttributes = node.Attributes;
                // Each attribute is copied only when present, so an absent one leaves the property
                // as QuestionFactory.GetQuestion created it. Numeric values go through
                // Converter.ToInt and are cast straight to the enums, so an unmapped number
                // becomes an enum value with no name.
                if (MyXmlAttributes[XML_ATT_KEY] != null)
                    MyQuestion.Key = MyXmlAttributes[XML_ATT_KEY].Value;
                if (MyXmlAttributes[XML_ATT_TYPE] != null)
                    MyQuestion.Type = (eQuestionType)Converter.ToInt(MyXmlAttributes[XML_ATT_TYPE].Value);
                if (MyXmlAttributes[XML_ATT_SHORTCUT] != null)
                    MyQuestion.Shortcut = MyXmlAttributes[XML_ATT_SHORTCUT].Value;
                if (MyXmlAttributes[XML_ATT_SHORTCAPTION] != null)
                    MyQuestion.ShortCaption = MyXmlAttributes[XML_ATT_SHORTCAPTION].Value;
                if (MyXmlAttributes[XML_ATT_LONGCAPTION] != null)
                    MyQuestion.LongCaption = MyXmlAttributes[XML_ATT_LONGCAPTION].Value;
                if (MyXmlAttributes[XML_ATT_PACKAGE] != null)
                    MyQuestion.RemoveInPackage = MyXmlAttributes[XML_ATT_PACKAGE].Value;
                if (MyXmlAttributes[XML_ATT_LOOP_LEVEL] != null)
                    MyQuestion.Level = Converter.ToInt(MyXmlAttributes[XML_ATT_LOOP_LEVEL].Value);
                if (MyXmlAttributes[XML_ATT_QUESTION_IN_LEVEL] != null)
                    MyQuestion.QuestionsInLoop = MyXmlAttributes[XML_ATT_QUESTION_IN_LEVEL].Value;

                // Child nodes not named r are skipped here rather than rejected, unlike in
                // GetCollection, but one malformed r child still makes the whole question null.
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    XmlNode MyChildNode = node.ChildNodes[i];
                    if (MyChildNode.Name == XML_NAME_RESPONSE)
                    {
                        IResponse MyResponse = GetResponse(MyChildNode);
                        if (MyResponse == null)
                            return null;
                        MyQuestion.Responses.Add(MyResponse);
                    }
                }
                return MyQuestion;
            }

            /// <summary>
            /// Converts an object to xml string 
            /// </summary>
            /// <param name="Object">The question object</param>
            public string GetXml(IQuestion Object)
            {
                // Captions are stripped with Converter.RemoveHTML, and then an empty short or long
                // caption falls back to the shortcut. For example, shortcut "Q1" with both
                // captions empty writes c="Q1" and lc="Q1".
                bool HasSubQuestion = (Object.SubQuestions.Count > 0);
                bool AltSrc = false;
                string Shortcut = Converter.RemoveHTML(Object.Shortcut);
                string Shortcat = Converter.RemoveHTML(Object.ShortCaption);
                string LongCaption = Converter.RemoveHTML(Object.LongCaption);
                if (Shortcat == string.Empty)
                    Shortcat = Shortcut;
                if (LongCaption == string.Empty)
                    LongCaption = Shortcut;
                string MyXmlString = "<" + XML_NAME_QUESTION + " ";
                // The k attribute carries UniqueIdentifier, while GetObject reads k back into Key,
                // so the two properties meet in the same attribute.
                MyXmlString += XML_ATT_KEY + "=\"" + Object.UniqueIdentifier + "\" ";
                MyXmlString += XML_ATT_TYPE + "=\"" + (int)Object.Type + "\" ";
                MyXmlString += XML_ATT_SHORTCUT + "=\"" + Shortcut + "\" ";
                MyXmlString += XML_ATT_SHORTCAPTION + "=\"" + Shortcat + "\" ";
                MyXmlString += XML_ATT_LONGCAPTION + "=\"" + LongCaption + "\" ";
                // p is written only as "1" when sub-questions exist, and pck, lL and inL are
                // omitted at their empty or zero values; on reading, their absence leaves the
                // defaults in place.
                if (HasSubQuestion)
                    MyXmlString += "" + XML_ATT_ISROOT + "=\"1\" ";
                if (Object.RemoveInPackage != string.Empty)
                    MyXmlString += "" + XML_ATT_PACKAGE + "=\"" + Object.RemoveInPackage + "\" ";
                if (Object.Level != 0)
                    MyXmlString += "" + XML_ATT_LOOP_LEVEL + "=\"" + Object.Level + "\" ";
                if (Object.QuestionsInLoop != string.Empty)
                    MyXmlString += "" + XML_ATT_QUESTION_IN_LEVEL + "=\"" + Object.QuestionsInLoop + "\" ";
                // vId and uId come from the attached calculated question and appear only when one
                // is set; GetObject does not read them back.
                if (Object.CalculatedQuestion != null)
                {
                    MyXmlString += "" + XML_ATT_CALCULATED_QUESTION_ID + "=\"" + Object.CalculatedQuestion.Id + "\" ";
                    MyXmlString += "" + XML_ATT_USER_ID + "=\"" + Object.CalculatedQuestion.CreatedBy + "\" ";
                }
                if (AltSrc)
                    MyXmlString += "" + XML_ATT_ALTERNATIVE_XML_SOURCE + "=\"-1\" ";
                if (Object.WasRenamed())
                    MyXmlString += "" + XML_ATT_WAS_RENAMED + "=\"1\" ";
                // The question element is always self-closed, so this method writes none of the
                // question's responses.
                MyXmlString += "/>";
                return MyXmlString; ;
            }

            /// <summary>
            /// Gets a response from a xml stream
            /// </summary>
            /// <param name="Node">The xml stream that conatins the data</param>
            public IResponse GetResponse(System.Xml.XmlNode Node)
            {
                // Accepts only an r element. Nested r children are parsed by recursion into
                // Responses, and each level becomes null if any of its descendants fails.
                if (Node.Name != XML_NAME_RESPONSE)
                {
                    m_MyLastException = new Exception("Incorrect tag name of response");
                    return null;
                }
                IResponse MyResponse = QuestionFactory.GetResponse();
                XmlAttributeCollection MyXmlAttributes = Node.Attributes;
                if (MyXmlAttributes[XML_ATT_KEY] != null)
                    MyResponse.EntryCode = MyXmlAttributes[XML_ATT_KEY].Value;
                if (MyXmlAttributes[XML_ATT_TYPE] != null)
                    MyResponse.Type = (eResponseType)Converter.ToInt(MyXmlAttributes[XML_ATT_TYPE].Value);
                if (MyXmlAttributes[XML_ATT_CAPTION] != null)
                    MyResponse.Caption = MyXmlAttributes[XML_ATT_CAPTION].Value;
                // on is parsed with Converter.ToBoolean. GetXml writes it only as 0 for an
                // unselected response, so a missing on leaves IsSelected at the value
                // QuestionFactory.GetResponse gave it.
                if (MyXmlAttributes[XML_ATT_ISSELECTED] != null)
                    MyResponse.IsSelected = Converter.ToBoolean(MyXmlAttributes[XML_ATT_ISSELECTED].Value);
                if (MyXmlAttributes[XML_ATT_SCRIPT] != null)
                    MyResponse.Script = MyXmlAttributes[XML_ATT_SCRIPT].Value;
                if (MyXmlAttributes[XML_ATT_BASE_TYPE] != null)
                    MyResponse.BaseType = (eResponseBaseType)Converter.ToInt(MyXmlAttributes[XML_ATT_BASE_TYPE].Value);
                for (int i = 0; i < Node.ChildNodes.Count; i++)
                {
                    XmlNode MyChildNode = Node.ChildNodes[i];
                    if (MyChildNode.Name == XML_NAME_RESPONSE)
                    {
                        IResponse MySubResponse = GetResponse(MyChildNode);
                        if (MySubResponse == null)
                            return null;
                        MyResponse.Responses.Add(MySubResponse);
                    }
                }
                return MyResponse;
            }

            /// <summary>
            /// Explicit implementation of IObjectTransformer&lt;IResponse&gt;.GetObject, needed
            /// because the public GetObject already takes an XmlNode and returns an IQuestion; it
            /// forwards to GetResponse.
            /// </summary>
            IResponse IObjectTransformer<IResponse>.GetObject(System.Xml.XmlNode node)
            {
                return GetResponse(node);
            }

            /// <summary>
            /// Converts an object to xml string 
            /// </summary>
            /// <param name="Object">The response object</param>
            public string GetXml(IResponse Object)
            {
                // Attributes are produced by Converter.GetXmlAttribute. k and c are always
                // written; p, on, s and bt appear only when they differ from their defaults:
                // sub-responses present, not selected, non-empty script, or a non-default base
                // type. The type attribute t is not written.
                bool HasSubResponse = (Object.Responses.Count > 0);
                StringBuilder MyXmlString = new StringBuilder();
                MyXmlString.Append("<" + XML_NAME_RESPONSE);
                MyXmlString.Append(Converter.GetXmlAttribute(XML_ATT_KEY, Object.EntryCode));
                MyXmlString.Append(Converter.GetXmlAttribute(XML_ATT_CAPTION, Converter.RemoveHTML(Object.Caption)));
                if (HasSubResponse)
                    MyXmlString.Append(Converter.GetXmlAttribute(XML_ATT_ISROOT, 1));
                if (!Object.IsSelected)
                    MyXmlString.Append(Converter.GetXmlAttribute(XML_ATT_ISSELECTED, 0));
                if (Object.Script != string.Empty)
                    MyXmlString.Append(Converter.GetXmlAttribute(XML_ATT_SCRIPT, Object.Script));
                if (Object.BaseType != eResponseBaseType.Default)
                    MyXmlString.Append(Converter.GetXmlAttribute(XML_ATT_BASE_TYPE, (int)Object.BaseType));
                // A response with children gets an open tag, each child serialized recursively in
                // order, and a closing tag; a response without children is self-closed.
                if (Object.Responses.Count > 0)
                {
                    MyXmlString.Append(">");
                    IEnumerator<IResponse> MyEnumerator = Object.Responses.GetEnumerator();
                    while (MyEnumerator.MoveNext())
                    {
                        MyXmlString.Append(GetXml(MyEnumerator.Current));
                    }
                    MyXmlString.Append("</" + XML_NAME_RESPONSE + ">");
                }
                else
                    MyXmlString.Append("/>");
                return MyXmlString.ToString();
            }
            #endregion
        }

        /// <summary>
        /// Question tranformer for the version 5.2
        /// </summary>
        private class QuestionTransformerFrom52 : IQuestionTransformer
        {
            /// <summary>
            /// Names of the 5.2 layout. Questions and responses both use item, and q and r are also
            /// accepted when reading; the question key and the response entry code share rid.
            /// </summary>
            private const string XML_NAME_QUESTION_COLLECTION = "tree";
            private const string XML_NAME_QUESTION = "item";
            private const string XML_NAME_QUESTION_FROM_TREE = "q";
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
            private const string XML_NAME_RESPONSE = "item";
            private const string XML_NAME_RESPONSE_FROM_TREE = "r";
            private const string XML_ATT_ENTRY_CODE = "rid";
            private const string XML_ATT_CAPTION = "c";
            private const string XML_ATT_ISSELECTED = "isC";
            private const string XML_ATT_LSWU = "LSWU";
            private const string XML_ATT_COEFFICIENT = "coeff";
            private const string XML_ATT_ISSORT = "isS";
            private const string XML_ATT_SCRIPT = "s";
            #region IQuestionTransformer Members

            private Exception m_MyLastException;
            /// <summary>
            /// Gets the last exception
            /// </summary>
            public Exception LastException
            {
                get { return m_MyLastException; }
            }

            /// <summary>
            /// Gets a object collection from a xml stream
            /// </summary>
            /// <param name="node">The stream that conatins the data</param>
            public IQuestionCollection GetCollection(System.Xml.XmlNode node)
            {
                // The root tag is tree, compared in lower case. Every child must be an item or q
                // element, or the collection comes back null.
                if (node.Name.ToLower() != XML_NAME_QUESTION_COLLECTION)
                {
                    m_MyLastException = new Exception("Incorrect tag name of collection of questions");
                    return null;
                }
                IQuestionCollection MyQuestionList = QuestionFactory.GetCollection();
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    IQuestion MyQuestion = GetObject(node.ChildNodes[i]);
                    if (MyQuestion == null)
                        return null;
                    MyQuestionList.Add(MyQuestion);
                }
                return MyQuestionList;
            }

            /// <summary>
            /// Converts a object collection to a xml string 
            /// </summary>
            /// <param name="objects">The collection object</param>
            public string GetXml(IQuestionCollection objects)
            {
                // Same wrapping as the current writer, with tree as the outer element.
                StringBuilder XmlStream = new StringBuilder();
                XmlStream.Append("<" + XML_NAME_QUESTION_COLLECTION + ">");
                IEnumerator<IQuestion> MyEnumerator = objects.GetEnumerator();
                while (MyEnumerator.MoveNext())
                    XmlStream.Append(GetXml(MyEnumerator.Current));
                XmlStream.Append("</" + XML_NAME_QUESTION_COLLECTION + ">");
                return XmlStream.ToString();
            }

            /// <summary>
            /// Gets a object from a xml stream
            /// </summary>
            /// <param name="node">The xml stream that conatins the data</param>
            public IQuestion GetObject(System.Xml.XmlNode node)
            {
                // Question elements may be named item or q. A question's item children are read as
                // responses, because both kinds share the item tag.
                if (node.Name != XML_NAME_QUESTION && node.Name != XML_NAME_QUESTION_FROM_TREE)
                {
                    m_MyLastException = new Exception("Incorrect tag name of question");
                    return null;
                }
                IQuestion MyQuestion = QuestionFactory.GetQuestion();

                XmlAttributeCollection MyXmlAttributes = node.Attributes;
                // Unlike the current layout, id is read into Id, and the key comes from rid.
                if (MyXmlAttributes[XML_ATT_ID] != null)
                    MyQuestion.Id = Converter.ToInt(MyXmlAttributes[XML_ATT_ID].Value);
                if (MyXmlAttributes[XML_ATT_KEY] != null)
                    MyQuestion.Key = MyXmlAttributes[XML_ATT_KEY].Value;
                if (MyXmlAttributes[XML_ATT_TYPE] != null)
                    MyQuestion.Type = (eQuestionType)Converter.ToInt(MyXmlAttributes[XML_ATT_TYPE].Value);
                if (MyXmlAttributes[XML_ATT_SHORTCUT] != null)
                    MyQuestion.Shortcut = MyXmlAttributes[XML_ATT_SHORTCUT].Value;
                if (MyXmlAttributes[XML_ATT_SHORTCAPTION] != null)
                    MyQuestion.ShortCaption = MyXmlAttributes[XML_ATT_SHORTCAPTION].Value;
                if (MyXmlAttributes[XML_ATT_LONGCAPTION] != null)
                    MyQuestion.LongCaption = MyXmlAttributes[XML_ATT_LONGCAPTION].Value;
                if (MyXmlAttributes[XML_ATT_PACKAGE] != null)
                    MyQuestion.RemoveInPackage = MyXmlAttributes[XML_ATT_PACKAGE].Value;
                if (MyXmlAttributes[XML_ATT_LOOP_LEVEL] != null)
                    MyQuestion.Level = Converter.ToInt(MyXmlAttributes[XML_ATT_LOOP_LEVEL].Value);
                if (MyXmlAttributes[XML_ATT_QUESTION_IN_LEVEL] != null)
                    MyQuestion.QuestionsInLoop = MyXmlAttributes[XML_ATT_QUESTION_IN_LEVEL].Value;
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    XmlNode MyChildNode = node.ChildNodes[i];
                    if (MyChildNode.Name == XML_NAME_RESPONSE || MyChildNode.Name == XML_NAME_RESPONSE_FROM_TREE)
                    {
                        IResponse MyResponse = GetResponse(MyChildNode);
                        if (MyResponse == null)
                            return null;
                        MyQuestion.Responses.Add(MyResponse);
                    }
                }
                return MyQuestion;
            }

            /// <summary>
            /// Converts an object to xml string 
            /// </summary>
            /// <param name="Object">The question object</param>
            public string GetXml(IQuestion Object)
            {
                bool HasSubQuestion = (Object.SubQuestions.Count > 0);
                bool AltSrc = false;
                string Shortcut = Converter.RemoveHTML(Object.Shortcut);
                string Shortcat = Converter.RemoveHTML(Object.ShortCaption);
                string LongCaption = Converter.RemoveHTML(Object.LongCaption);
                if (Shortcat == string.Empty)
                    Shortcat = Shortcut;
                if (LongCaption == string.Empty)
                    LongCaption = Shortcut;
                string MyXmlString = "<" + XML_NAME_QUESTION + " ";
                // Writes id, rid, t, the captions, cont and PackRI on every question, PackRI even
                // when it is empty; cont is Converter.ToInt of HasSubQuestion. Captions use the
                // same shortcut fallback as the current layout, and the element is self-closed.
                MyXmlString += XML_ATT_ID + "=\"" + Object.Id + "\" ";
                MyXmlString += XML_ATT_KEY + "=\"" + Object.Key + "\" ";
                MyXmlString += XML_ATT_TYPE + "=\"" + (int)Object.Type + "\" ";
                MyXmlString += XML_ATT_SHORTCUT + "=\"" + Shortcut + "\" ";
                MyXmlString += XML_ATT_SHORTCAPTION + "=\"" + Shortcat + "\" ";
                MyXmlString += XML_ATT_LONGCAPTION + "=\"" + LongCaption + "\" ";
                MyXmlString += XML_ATT_ISROOT + "=\"" + Converter.ToInt(HasSubQuestion) + "\" ";
                MyXmlString += "" + XML_ATT_PACKAGE + "=\"" + Object.RemoveInPackage + "\" ";
                if (Object.Level != 0)
                    MyXmlString += "" + XML_ATT_LOOP_LEVEL + "=\"" + Object.Level + "\" ";
                if (Object.QuestionsInLoop != string.Empty)
                    MyXmlString += "" + XML_ATT_QUESTION_IN_LEVEL + "=\"" + Object.QuestionsInLoop + "\" ";
                if (AltSrc)
                    MyXmlString += "" + XML_ATT_ALTERNATIVE_XML_SOURCE + "=\"-1\" ";
                MyXmlString += "/>";
                return MyXmlString; ;
            }

            /// <summary>
            /// Gets a response from a xml stream
            /// </summary>
            /// <param name="Node">The xml stream that conatins the data</param>
            public IResponse GetResponse(System.Xml.XmlNode Node)
            {
                if (Node.Name != XML_NAME_RESPONSE && Node.Name != XML_NAME_RESPONSE_FROM_TREE)
                {
                    m_MyLastException = new Exception("Incorrect tag name of response");
                    return null;
                }
                IResponse MyResponse = QuestionFactory.GetResponse();
                XmlAttributeCollection MyXmlAttributes = Node.Attributes;
                // The id is required here. A numeric value is used directly; otherwise the text
                // after the last '~' must be numeric. For example, "grp~12" gives Id 12, while
                // "grp~x", or a non-numeric value with no '~', fails the whole response.
                string strId = string.Empty;
                if (MyXmlAttributes[XML_ATT_ID] != null)
                    strId = MyXmlAttributes[XML_ATT_ID].Value;

                if (MathUsefull.IsNumber(strId))
                {
                    MyResponse.Id = Converter.ToInt(strId);
                }
                else
                {
                    string[] strTemp = strId.Split('~');
                    if (strTemp.Length > 1)
                    {
                        if (MathUsefull.IsNumber(strTemp[strTemp.Length - 1]))
                        {
                            MyResponse.Id = Converter.ToInt(strTemp[strTemp.Length - 1]);
                        }
                        else
                        {
                            m_MyLastException = new Exception("Cannot found the id of response");
                            return null;
                        }
                    }
                    else
                    {
                        m_MyLastException = new Exception("Cannot found the id of response");
                        return null;
                    }
                }

                if (MyXmlAttributes[XML_ATT_ENTRY_CODE] != null)
                    MyResponse.EntryCode = MyXmlAttributes[XML_ATT_ENTRY_CODE].Value;
                if (MyXmlAttributes[XML_ATT_TYPE] != null)
                    MyResponse.Type = (eResponseType)Converter.ToInt(MyXmlAttributes[XML_ATT_TYPE].Value);
                if (MyXmlAttributes[XML_ATT_CAPTION] != null)
                    MyResponse.Caption = MyXmlAttributes[XML_ATT_CAPTION].Value;
                if (MyXmlAttributes[XML_ATT_ISSELECTED] != null)
                    MyResponse.IsSelected = Converter.ToBoolean(MyXmlAttributes[XML_ATT_ISSELECTED].Value);
                // LSWU is handed to Properties.FromKey and isS to Settings.AllowSort; coeff is not
                // read back.
                if (MyXmlAttributes[XML_ATT_LSWU] != null)
                    MyResponse.Properties.FromKey(MyXmlAttributes[XML_ATT_LSWU].Value);
                if (MyXmlAttributes[XML_ATT_ISSORT] != null)
                    MyResponse.Settings.AllowSort = Converter.ToBoolean(MyXmlAttributes[XML_ATT_ISSORT].Value);
                if (MyXmlAttributes[XML_ATT_SCRIPT] != null)
                    MyResponse.Script = MyXmlAttributes[XML_ATT_SCRIPT].Value;
                // On each pass over the child nodes, including ones that are not responses,
                // EntryCode is set to the Id text and Type to Group, replacing any rid and t read
                // above. A response without children keeps them. For example, id 7, rid "A" and
                // one item child end with EntryCode "7".
                for (int i = 0; i < Node.ChildNodes.Count; i++)
                {
                    MyResponse.EntryCode = MyResponse.Id.ToString();
                    MyResponse.Type = eResponseType.Group;
                    XmlNode MyChildNode = Node.ChildNodes[i];
                    if (MyChildNode.Name == XML_NAME_RESPONSE || MyChildNode.Name == XML_NAME_RESPONSE_FROM_TREE)
                    {
                        IResponse MySubResponse = GetResponse(MyChildNode);
                        if (MySubResponse == null)
                            return null;
                        MyResponse.Responses.Add(MySubResponse);
                    }
                }
                return MyResponse;
            }

            /// <summary>
            /// Same explicit forwarding to GetResponse as in the current transformer.
            /// </summary>
            IResponse IObjectTransformer<IResponse>.GetObject(System.Xml.XmlNode node)
            {
                return GetResponse(node);
            }
            /// <summary>
            /// Converts an object to xml string 
            /// </summary>
            /// <param name="Object">The response object</param>
            public string GetXml(IResponse Object)
            {
                // Every attribute is written on each response. t is fixed at -1 and coeff at 1,
                // and cont is 0 because HasSubResponse stays false. isC and isS are numbers from
                // Converter.ToInt, and LSWU comes from Properties.ToKey, the counterpart of
                // FromKey in GetResponse. The element is self-closed.
                bool HasSubResponse = false;
                string MyXmlString = "<" + XML_NAME_RESPONSE + " ";
                MyXmlString += XML_ATT_ID + "=\"" + Object.Id + "\" ";
                MyXmlString += XML_ATT_ENTRY_CODE + "=\"" + Converter.HTMLEncode(Object.EntryCode) + "\" ";
                MyXmlString += XML_ATT_TYPE + "=\"-1\" ";
                MyXmlString += XML_ATT_CAPTION + "=\"" + Converter.RemoveHTML(Object.Caption) + "\" ";
                MyXmlString += XML_ATT_ISROOT + "=\"" + Converter.ToInt(HasSubResponse) + "\" ";
                MyXmlString += "" + XML_ATT_ISSELECTED + "=\"" + Converter.ToInt(Object.IsSelected) + "\" ";
                MyXmlString += "" + XML_ATT_LSWU + "=\"" + Object.Properties.ToKey() + "\" ";
                MyXmlString += "" + XML_ATT_ISSORT + "=\"" + Converter.ToInt(Object.Settings.AllowSort) + "\" ";
                MyXmlString += "" + XML_ATT_COEFFICIENT + "=\"1\" ";
                // The entry code, caption (through RemoveHTML) and script are HTML-encoded.
                MyXmlString += "" + XML_ATT_SCRIPT + "=\"" + Converter.HTMLEncode(Object.Script) + "\" ";
                MyXmlString += "/>";
                return MyXmlString; ;
            }
            #endregion
        }

        #region Enumerations
        /// <summary>
        /// Specify the transformer version
        /// </summary>
        public enum eQuestionTransformerVersion
        {
            /// <summary>
            /// LastVersion is an alias with the same value 53, so comparisons cannot tell it apart
            /// from Version53.
            /// </summary>
            Version53 = 53,
            /// <summary>
            /// The latest question version
            /// </summary>
            LastVersion = Version53,
            /// <summary>
            /// The version 5.2
            /// </summary>
            Version52 = 52,
        }
        #endregion
    }
}
