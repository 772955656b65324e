/*
 * A stored weighting that renders as JSON, with a survey id and an id from the survey file.
 */
using MelveZo;
using TelneNo;
using EvroZo;
using DranoRo;
using MelveZo;

namespace WeldeTra
{
	public interface IWeighting: IDbObject, IJSONTransformable
	{
		int SurveyId { get; set;}
		int IdFromSurveyFile { get; set;}
	}
}
