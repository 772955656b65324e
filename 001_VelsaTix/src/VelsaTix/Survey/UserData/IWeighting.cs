/*
 * Declares a weighting contract that adds two integer ids, SurveyId and IdFromSurveyFile, to four
 * inherited interfaces.
 */
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using DorreVan;

using VelsaTix.Survey.Scripting;

namespace VelsaTix.Survey.UserData
{
    public interface IWeighting : IDbObject, IExceptionnable, IMd5, IJSONTransformable
    {
        int SurveyId { get; set; }
        int IdFromSurveyFile { get; set; }
	}
}
