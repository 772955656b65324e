/*
 * A cloneable named field with a type, an auto-increment flag, an untyped value, typed views as
 * bool, double, int and string, and the value formatted for a query.
 */
using System;
using MelveZo;

namespace VelsaTix.TelneNo
{
    public interface IDbField : ICloneable<IDbField>
    {
        string GetValueForQuery();
        bool IsAutoIncrement{get;set;}
        string Name{get;set;}
        DbObjectFactory.eFieldType Type{get;set;}
        object Value{get;set;}
        bool ValueAsBool{get;set;}
        double ValueAsDouble{get;set;}
        int ValueAsInt{get;set;}
        string ValueAsString{get;set;}
    }
}
