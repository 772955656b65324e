/*
 * Clonable, XML-serializable field list reachable by position or by string key, with ContainsField
 * to test a name before indexing.
 */
using System;
using VelsaTix.Core;

namespace VelsaTix.DataAccessLayer
{
    public interface IDbFieldCollection : ICloneable<IDbFieldCollection>, IXmlSerializable
    {
        void Add(IDbField field);
        
        void Clear();

        bool ContainsField(string name);
        
        int Count { get; }
        
        IDbField this[int index] { get; set; }

        IDbField this[string key] { get; set; }
    }
}
