/*
 * An XML transformer for questions, question collections and responses, with a direct GetResponse
 * from an XmlNode.
 */
using System;
using MelveZo;
using TelneNo;
using WeldeTra;

namespace WeldeTra
{
    [System.CLSCompliant(false)]
    public interface IQuestionTransformer : IObjectCollectionTransformer<IQuestion, IQuestionCollection>, IObjectTransformer<IQuestion>, IObjectTransformer<IResponse>
    {
        IResponse GetResponse(System.Xml.XmlNode Node);
    }
}
