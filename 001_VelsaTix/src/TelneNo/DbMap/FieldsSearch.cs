using System.Security.Cryptography;
using System.Xml.Serialization;

namespace TelneNo.DbMap
{
	/// <summary>
	/// All fields of all tables
	/// </summary>
	public sealed class FieldsSearch
    {
		/// <summary>
		/// Get the table name of a qdesign class
		/// </summary>
		/// <param name="ObjectTypeName">The qdesign class name</param>
		/// <returns>The name of the table in database.</returns>
		public static string GetTableName(string ObjectTypeName)
		{
			// Keys are matched exactly and case-sensitively. Any other type name, including null,
			// falls through to the empty string, so callers must test for empty before building
			// SQL.
			switch(ObjectTypeName)
			{
				case("Company"):
					return AV_COMPANIES.TABLE_NAME;
				case("Group"):
					return AV_GROUPS.TABLE_NAME;
				case("User"):
					return AV_USERS.TABLE_NAME;
				case("Survey"):
					return AV_SURVEYS.TABLE_NAME;
				case("Right"):
					return AV_RIGHTS.TABLE_NAME;
				case("Language"):
					return AV_LANGUAGES.TABLE_NAME;
                // ChartTemplate and TabStyle have entries here and in the two lookups below. A new
                // type needs a case in all three methods, or the chain type to table to key column
                // breaks silently.
                case ("ChartTemplate"):
                    return AV_CHARTTEMPLATES.TABLE_NAME;
				case("Weighting"):
					return AV_WEIGHTING.TABLE_NAME;
				case("SubPopulation"):
					return AV_SUBPOPULATION.TABLE_NAME;
                case ("TabStyle"):
                    return AV_TABSTYLES.TABLE_NAME;
                case ("CalculatedQuestion"):
                    return AV_CALCULATED_QUESTION.TABLE_NAME;
                case ("Portfolio"):
                    return AV_PORTFOLIO.TABLE_NAME;
				// Tables that have constants but no case here, such as AV_Users_Sharing or
				// AV_Tasks, also come back empty.
				default:
					return string.Empty;
			}
		}

        /// <summary>
		/// Get the key field name of the table.
		/// </summary>
		/// <param name="TableName">The name of the table</param>
		/// <returns>The key field of the table</returns>
		public static string GetFieldId(string TableName)
		{
			// Takes the table name that GetTableName returns, not the type name. Passing "Company"
			// here yields the empty string.
			switch(TableName)
			{
				// Case labels must be compile-time constants, which is why the table names are
				// declared const rather than static readonly.
				case(AV_COMPANIES.TABLE_NAME):
					return AV_COMPANIES.ID;
				case(AV_GROUPS.TABLE_NAME):
					return AV_GROUPS.ID;
				case(AV_USERS.TABLE_NAME):
					return AV_USERS.ID;
				case(AV_SURVEYS.TABLE_NAME):
					return AV_SURVEYS.ID;
				case(AV_RIGHTS.TABLE_NAME):
					return AV_RIGHTS.ID;
				case(AV_LANGUAGES.TABLE_NAME):
					return AV_LANGUAGES.ID;
				case(AV_CHARTTEMPLATES.TABLE_NAME):
					return AV_CHARTTEMPLATES.ID;
				case(AV_WEIGHTING.TABLE_NAME):
					return AV_WEIGHTING.ID;
				case(AV_SUBPOPULATION.TABLE_NAME):
					return AV_SUBPOPULATION.ID;
                case (AV_CALCULATED_QUESTION.TABLE_NAME):
                    return AV_CALCULATED_QUESTION.ID;
                case (AV_PORTFOLIO.TABLE_NAME):
                    return AV_PORTFOLIO.ID;
                case(AV_TABSTYLES.TABLE_NAME):
                    return AV_TABSTYLES.ID;
				// An unknown or null table name gives the empty string, not an exception.
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Get the name field name of the table.
		/// </summary>
		/// <param name="TableName">The name of the table</param>
		/// <returns>The field name of the table</returns>
		public static string GetFieldName(string TableName)
		{
			// Same keys as GetFieldId. The name column differs per table, for example
			// "CompanyName" for AV_Companies and "Shortcut" for AV_Survey_Variables.
			switch(TableName)
			{
				case(AV_COMPANIES.TABLE_NAME):
					return AV_COMPANIES.NAME;
				case(AV_GROUPS.TABLE_NAME):
					return AV_GROUPS.NAME;
				case(AV_USERS.TABLE_NAME):
					return AV_USERS.NAME;
				case(AV_SURVEYS.TABLE_NAME):
					return AV_SURVEYS.NAME;
				case(AV_RIGHTS.TABLE_NAME):
					return AV_RIGHTS.NAME;
				case(AV_LANGUAGES.TABLE_NAME):
					return AV_LANGUAGES.NAME;
				case(AV_CHARTTEMPLATES.TABLE_NAME):
					return AV_CHARTTEMPLATES.NAME;
				case(AV_WEIGHTING.TABLE_NAME):
					return AV_WEIGHTING.NAME;
				case(AV_SUBPOPULATION.TABLE_NAME):
					return AV_SUBPOPULATION.NAME;
                case(AV_CALCULATED_QUESTION.TABLE_NAME):
                    return AV_CALCULATED_QUESTION.NAME;
                case (AV_PORTFOLIO.TABLE_NAME):
                    return AV_PORTFOLIO.NAME;
                case (AV_TABSTYLES.TABLE_NAME):
                    return AV_TABSTYLES.NAME;
				// An unknown or null table name gives the empty string.
				default:
					return string.Empty;
			}
		}
    }
}
