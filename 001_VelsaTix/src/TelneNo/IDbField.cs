using System;
using System.Linq;
using MelveZo;

namespace TelneNo
{
    ///<summary>
    /// Utilization:
    ///   In memory, we are manipulating the values in string.
    ///   But, the values are into the database with their own type.
    ///   So, we add an field type for the convertion in and from the database.
    ///</summary>
    ///<remarks>
    /// SyvonixDataBase - DbField is the class for managed database field used into Syvonix DataBase.
    /// In the database system, we need to include the state table between the database and the user.
    /// This table is used for system manged database field, such as :
    ///   - Creation User for a questionnaire
    ///   - Creation Date of the modification of the questionnaire
    /// A Boolean value, WasUpdated is used to know if theses fields are updated.
    /// The WasUpdated value is used, when we do a Save().
    ///</remarks>
    public interface IDbField : ICloneable<IDbField>
    {
        /// <summary>
        /// return the value to have its format inside the database
        /// </summary>
        string GetValueForQuery();
        /// <summary>
        /// Mark this when the database assigns the value, so the field's own value is not relied on
        /// for inserts.
        /// </summary>
        bool IsAutoIncrement { get; set; }
        string Name { get; set; }
        /// <summary>
        /// The field type controls how the value, which is held as a string in memory, is converted
        /// to and from its database type.
        /// </summary>
        DbObjectFactory.eFieldType Type { get; set; }
        /// <summary>
        /// Define or Get the value of a field.
        /// The Value is stored into a string to preserve its maximum precision.
        /// </summary>
        object Value { get; set; }
        /// <summary>
        /// These typed accessors convert the string value, so a value that cannot be converted to
        /// the requested type will not round-trip.
        /// </summary>
        bool ValueAsBool { get; set; }
        double ValueAsDouble { get; set; }
        int ValueAsInt { get; set; }
        string ValueAsString { get; set; }
    }
}
