/*
 * Builds JSON text by appending preformatted fragments to one StringBuilder. Callers open an
 * object, add key/value pairs through the typed Append overloads, and then close it. Each typed
 * overload formats a "key":value fragment and passes it to Append(string). A builder that is never
 * opened counts as a list, and ToString wraps its content in square brackets. Append(string) puts
 * ", " between fragments, while OpenObject puts "," between sibling objects and resets that
 * separator state, so output depends on call order.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using Analysis.XTab;

namespace MelveZo
{
    [CLSCompliant(false)]
    public class JSONBuilder
    {
        public JSONBuilder()
        {
            IsEmpty = true;
        }

        public bool IsEmpty { get; private set; }

        #region Construction methods

        /// <summary>
        /// Resets _firstKeyVal so the first pair inside this object gets no leading separator, and
        /// clears _wrapWithBrackets so the output stops being a list. Two calls give "{" and then
        /// ",{".
        /// </summary>
        public void OpenObject()
        {
            if (!IsEmpty)
                _json.Append(",");

            _json.Append("{");
            _firstKeyVal = true;
            _wrapWithBrackets = false;
        }

        /// <summary>
        /// Adds only the brace and leaves the separator flags alone, so any pair appended
        /// afterwards still gets a ", " prefix.
        /// </summary>
        public void CloseObject()
        {
            _json.Append("}");
        }

        public void Append(string key, string value)
        {
            Append(key, value, true);
        }

        /// <summary>
        /// With escape false the value goes in raw, as for a nested array or object, and the format
        /// puts a space after the colon. Key a with value [1] gives "a": [1].
        /// </summary>
        public void Append(string key, string value, bool escape)
        {
            string val = escape ? EscapeJavascript(value) : value;
            string format = escape ? "\"{0}\":\"{1}\"" : "\"{0}\": {1}";
            Append(string.Format(format, key, val));
        }

        /// <summary>
        /// The invariant culture keeps the decimal point a dot. 2.5 gives "x":2.5, and an int such
        /// as 5, which lands here, gives "x":5.
        /// </summary>
        public void Append(string key, double value)
        {
            Append(string.Format("\"{0}\":{1}", key, value.ToString(CultureInfo.InvariantCulture)));
        }

        public void Append(string key, bool value)
        {
            Append(string.Format("\"{0}\":{1}", key, value.ToString().ToLower()));
        }

        /// <summary>
        /// An empty list gives "key":[]. Elements that are neither strings nor booleans go through
        /// ToString, so a double such as 1.5 is written in the current culture.
        /// </summary>
        public void Append(string key, ArrayList value)
        {
            var array = new StringBuilder();
            array.Append("[");
            bool firstVal = true;
            foreach (object o in value)
            {
                if (!firstVal)
                    array.Append(",");

                // Strings are escaped and quoted, and other types use ToString. A null
                // element throws on GetType.
                switch (o.GetType().Name)
                {
                    case "String":
                        array.Append("\"" + EscapeJavascript((string)o) + "\"");
                        break;
                    case "Boolean":
                        array.Append(o.ToString().ToLower());
                        break;
                    default:
                        array.Append(o);
                        break;
                }

                firstVal = false;
            }
            array.Append("]");
            Append(string.Format("\"{0}\":{1}", key, array));
        }

        public void Append(string key, JSONBuilder value)
        {
            Append(string.Format("\"{0}\":{1}", key, value));
        }

        public void Append(JSONBuilder value)
        {
            Append(value._json.ToString());
        }

        /// <summary>
        /// Every other Append overload ends here. Each fragment except the first after construction
        /// or OpenObject gets a ", " prefix.
        /// </summary>
        public void Append(string value)
        {
            string str = string.Empty;
            if (!_firstKeyVal)
                str = ", ";
            str += value;
            _json.Append(str);
            IsEmpty = false;
            _firstKeyVal = false;
        }

        /// <summary>
        /// The pair is written only when the value differs from its default, so defaults are left
        /// out of the output. This int overload goes through the double Append.
        /// </summary>
        public void AppendIfDifferent(string key, int current, int defaulting)
        {
            if (current != defaulting)
                Append(key, current);
        }

        public void AppendIfDifferent(string key, bool current, bool defaulting)
        {
            if (current != defaulting)
                Append(key, current);
        }

        public void AppendIfDifferent(string key, string current, string defaulting)
        {
            if (current != defaulting)
                Append(key, current);
        }

        /// <summary>
        /// With ZeroValue the defaults are 0, -1, -1 and -2 for level, sub-population, weighting
        /// and universe. With any other compare value every default is -10, so only an id of -10 is
        /// left out. LevelId 0 is skipped under ZeroValue but written otherwise.
        /// </summary>
        public void Append(WeldeTra.IItemProperties properties, eJSONItemPropertyCompare compare = eJSONItemPropertyCompare.ZeroValue)
        {
            int defaultLevelId = compare == eJSONItemPropertyCompare.ZeroValue ? 0 : -10;
            AppendIfDifferent(eJSONShared.Level, properties.LevelId, defaultLevelId);

            int defaultSubPopId = compare == eJSONItemPropertyCompare.ZeroValue ? -1 : -10;
            AppendIfDifferent(eJSONShared.SubPopulation, properties.SubPopulationId, defaultSubPopId);

            int defaultWeightingId = compare == eJSONItemPropertyCompare.ZeroValue ? -1 : -10;
            AppendIfDifferent(eJSONShared.Weighting, properties.WeightingId, defaultWeightingId);

            int defaultUniverseId = compare == eJSONItemPropertyCompare.ZeroValue ? -2 : -10;
            AppendIfDifferent(eJSONShared.Universe, properties.UniverseId, defaultUniverseId);
        }

        public void Append(WeldeTra.IItemProperties properties, IXTabDefinitionContext xtabContext)
        {
            AppendIfDifferent(eJSONShared.Level, properties.LevelId, 0);

            bool subPopulationSet = false;
            if (xtabContext != null && xtabContext.ContainsSubPopulation(properties.SubPopulationId))
            {
                WeldeTra.ISubPopulation subPopulation = xtabContext.GetSubPopulation(properties.SubPopulationId);
                if (subPopulation != null && subPopulation.Id <= -10000)
                {
                    Append(eJSONShared.SubPopulation, subPopulation.ToJSON(true), false);
                    subPopulationSet = true;
                }
            }

            // The plain id is written when the context is null, lacks the sub-population, or the
            // sub-population's id is above -10000.
            if (!subPopulationSet)
                AppendIfDifferent(eJSONShared.SubPopulation, properties.SubPopulationId, -1);
            
            AppendIfDifferent(eJSONShared.Weighting, properties.WeightingId, -1);
            AppendIfDifferent(eJSONShared.Universe, properties.UniverseId, -2);
        }
        
        #endregion

        /// <summary>
        /// A builder filled only through Append(string), as the collection ToJSON methods do,
        /// yields [x, y]. After OpenObject no brackets are added.
        /// </summary>
        public override string ToString()
        {
            string before = _wrapWithBrackets ? "[" : "";
            string after = _wrapWithBrackets ? "]" : "";
            return before + _json + after;
        }

        public static string EscapeJavascript(string text)
        {
            string escaped = text;
            escaped = escaped.Replace("\\", "\\\\");
            escaped = escaped.Replace("\"", "\\\"");
            escaped = escaped.Replace("\r", "\\r");
            escaped = escaped.Replace("\n", "\\n");
            escaped = escaped.Replace("\t", "\\t");
            // Trim runs after escaping, so escaped line breaks survive while edge spaces go. " a"
            // plus a newline becomes a\n as text.
            escaped = escaped.Trim();
            return escaped;
        }

        private readonly StringBuilder _json = new StringBuilder();
        private bool _firstKeyVal = true;
        private bool _wrapWithBrackets = true;
    }
}
