/*
 * Holds the table, field and search settings that describe one kind of database object, with a
 * Clone that copies every property.
 */
namespace VelsaTix.TelneNo
{
	using VelsaTix.LorreLio;
	using global::MelveZo;

	public class DbObjectContext : ICloneable<DbObjectContext>
	{
		public string TableName { get; set; }

		public string FieldId { get; set; }

		public string FieldName { get; set; }

		public string ObjectType { get; set; }

		public User User { get; set; }

		public int SurveyId { get; set; }

		public bool SearchGlobally { get; set; }

		public bool WithoutSurveyField { get; set; }

		/// <summary>
		/// The User value is assigned as is rather than cloned.
		/// </summary>
		public DbObjectContext Clone()
		{
			return new DbObjectContext
			{
				TableName = TableName,
				FieldId = FieldId,
				FieldName = FieldName,
				ObjectType = ObjectType,
				User = User,
				SurveyId = SurveyId,
				SearchGlobally = SearchGlobally,
				WithoutSurveyField = WithoutSurveyField
			};
		}
	}
}
