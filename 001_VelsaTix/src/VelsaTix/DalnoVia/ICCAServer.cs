/*
 * A stored server record with a description and a surveys connection string.
 */
using VelsaTix.TelneNo;

namespace VelsaTix.DalnoVia
{
	public interface ICCAServer : IDbObject
	{
		string Description{get;set;}
		string SurveysConnectionString{get;set;}
	}
}
