using VelsaTix.Core;
using System;

namespace VelsaTix.DataAccessLayer
{
    /// <summary>Contract for a DbField</summary>
    public interface IDbField : ICloneable<IDbField> , IXmlSerializable
    {
        /// <summary>
        /// Generates a string representing the value to pass in a query statement
        /// according to its type.
        /// </summary>
        /// <returns>A string formated according to the type of DbField.Value</returns>
        string GetValueForQuery();
        
        /// <summary>
        /// Auto-increment fields are filled in by the database.
        /// </summary>
        bool IsAutoIncrement { get; set; }

        string Name { get; set; }

        /// <summary>
        /// The declared type; GetValueForQuery formats Value according to it.
        /// </summary>
        DbObjectFactory.eFieldType Type { get; set; }

        object Value { get; set; }

        /// <summary>
        /// The typed accessors convert Value, so each assumes it holds a compatible value.
        /// </summary>
        bool ValueAsBool { get; set; }

        double ValueAsDouble { get; set; }

        int ValueAsInt { get; set; }

        string ValueAsString { get; set; }

        /// <summary>Value of the DbField when interpret as a DateTimeOffset</summary>
        DateTimeOffset ValueAsDateTimeOffset { get; set; }
    }
}
