/*
 * Defines the string constants "languages" and "abbr", grouped as survey and survey-language JSON
 * keys.
 */
using System.Web;

using MelveZo;

namespace WeldeTra
{
    public sealed class eJSONSurvey
    {
        public const string Languages = "languages";
    }

    public sealed class eJSONSurveyLanguage
    {
        public const string Abbreviation = "abbr";
    }
}
