using System;
using System.Collections;
using System.Text;
using VelsaTix.Analysis.XTab;
using VelsaTix.Survey;
using VelsaTix.Survey.UserData;

namespace VelsaTix.Core
{
    /// <summary>
    /// Provides an easy way to create a JSON string
    /// </summary>
    [System.CLSCompliant(false)]
    public class JSONBuilder
    {
        public JSONBuilder()
        {
            this.IsEmpty = true;
        }

        #region Properties (3)
        /// <summary>
        /// Indicates if the builder contains any property
        /// </summary>
        public bool IsEmpty { get; private set; }

        private bool _firstKeyVal = true;
        private readonly StringBuilder _json = new StringBuilder();
        private bool _wrapWithBrackets = true;
        #endregion

        #region Methods (11)
        /// <summary>
        /// Inserts an open curly bracket "{"
        /// </summary>
        public void OpenObject()
        {
            // A comma goes before every object except the first, so several objects can be placed
            // in one builder.
            if (!this.IsEmpty) this._json.Append(",");
            this._json.Append("{");
            this._firstKeyVal = true;
            // Once an object is opened the output is no longer wrapped in square brackets; a
            // builder holding only raw pairs gets wrapped in an array.
            this._wrapWithBrackets = false;
        }

        /// <summary>
        /// Inserts a close curly bracket "}"
        /// </summary>
        public void CloseObject()
        {
            this._json.Append("}");
        }

        /// <summary>
        /// Appends a string to the json string
        /// </summary>
        /// <param name="key">The attribute</param>
        /// <param name="value">The value</param>
        public void Append(string key, string value)
        {
            this.Append(key, value, true);
        }

        /// <summary>
        /// Appends a string to to the json string
        /// </summary>
        /// <param name="key">The attribute</param>
        /// <param name="value">The value</param>
        /// <param name="escape">Indicates if the text must be escaped</param>
        public void Append(string key, string value, bool escape)
        {
            string v = (escape) ? EscapeJavascript(value) : value;
            // Without escaping the value is written as it stands, so the caller must pass valid
            // JSON such as a number, object or array.
            string format = (escape) ? "\"{0}\":\"{1}\"" : "\"{0}\": {1}";
            Append(string.Format(format, key, v));
        }

        /// <summary>
        /// Appends a double value to the json string
        /// </summary>
        /// <param name="key">The attribute</param>
        /// <param name="value">The value</param>
        public void Append(string key, double value)
        {
            // Invariant culture keeps the decimal point a dot; a comma-decimal culture would
            // produce invalid JSON.
            Append(string.Format("\"{0}\":{1}", key, value.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Appends a boolean value to the json string
        /// </summary>
        /// <param name="key">The attribute</param>
        /// <param name="value">The value</param>
        public void Append(string key, bool value)
        {
            // Lower case is needed because bool.ToString gives "True" and "False", which JSON does
            // not accept.
            Append(string.Format("\"{0}\":{1}", key, value.ToString().ToLower()));
        }

        /// <summary>
        /// Appends an array of values to the json string
        /// </summary>
        /// <param name="key">The attribute</param>
        /// <param name="value">The value</param>
        public void Append(string key, ArrayList value)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("[");
            bool first = true;
            foreach (object o in value)
            {
                if (!first) builder.Append(",");
                // The switch goes by the runtime type name; an int's name is "Int32", so ints take
                // the default branch, which writes the same digits.
                switch (o.GetType().Name)
                {
                    case "String":
                        // Strings in an array are quoted and escaped, like single values
                        // written through Append with escaping.
                        builder.Append("\"" + (o == null ? null : EscapeJavascript(o.ToString())) + "\"");
                        break;
                    case "Boolean":
                        builder.Append(o.ToString().ToLower());
                        break;
                    case "Int":
                        builder.Append(((int)o).ToString(System.Globalization.CultureInfo.InvariantCulture));
                        break;
                    case "Double":
                        builder.Append(((double)o).ToString(System.Globalization.CultureInfo.InvariantCulture));
                        break;
                    default:
                        builder.Append(o);
                        break;
                }
                first = false;
            }
            builder.Append("]");
            Append(string.Format("\"{0}\":{1}", key, builder));
        }

        /// <summary>
        /// Appends a JSONBuilder as a value
        /// </summary>
        /// <param name="key">The attribute</param>
        /// <param name="value">The value</param>
        public void Append(string key, JSONBuilder value)
        {
            Append(string.Format("\"{0}\":{1}", key, value));
        }

        /// <summary>
        /// Appends a JSONBuilder as well
        /// </summary>
        /// <param name="value">The JSONBuilder</param>
        public void Append(JSONBuilder value)
        {
            // Copies the inner text without its bracket wrapping, so the content merges into this
            // builder.
            Append(value._json.ToString());
        }

        /// <summary>
        /// Appends a raw string as well
        /// </summary>
        /// <param name="value">The raw string value</param>
        public void Append(string value)
        {
            string first = string.Empty;
            // A separator goes before every entry except the first after an object was opened.
            if (!this._firstKeyVal)
            {
                first = ", ";
            }
            first += value;
            this._json.Append(first);
            this.IsEmpty = false;
            this._firstKeyVal = false;
        }

        /// <summary>
        /// Appends a value only if value is different
        /// </summary>
        /// <param name="key">The attribute</param>
        /// <param name="current">The current value</param>
        /// <param name="defaulting">The defaulting value</param>
        public void AppendIfDifferent(string key, int current, int defaulting)
        {
            if (current != defaulting)
            {
                Append(key, current);
            }
        }

        /// <summary>
        /// Appends a value only if value is different
        /// </summary>
        /// <param name="key">The attribute</param>
        /// <param name="current">The current value</param>
        /// <param name="defaulting">The defaulting value</param>
        public void AppendIfDifferent(string key, bool current, bool defaulting)
        {
            if (current != defaulting)
            {
                Append(key, current);
            }
        }

        /// <summary>
        /// Appends a value only is value is different
        /// </summary>
        /// <param name="key">The attribute</param>
        /// <param name="current">The current value</param>
        /// <param name="defaulting">The defaulting value</param>
        public void AppendIfDifferent(string key, string current, string defaulting)
        {
            if (current != defaulting)
            {
                Append(key, current);
            }
        }

        /// <summary>
        /// Appends the standard properties from an item
        /// </summary>
        /// <param name="properties">The properties of the item</param>
        /// <param name="definitionContext">Inline population context </param>
        public void Append(IItemProperties properties, IXTabDefinitionContext definitionContext, eJSONItemPropertyCompare compare)
        {
            // The compare mode picks the default to skip against: in ZeroValue mode values equal to
            // the usual defaults are left out, otherwise -10 is used as the comparison value.
            int defaultValue = compare == eJSONItemPropertyCompare.ZeroValue ? 0 : -10;
            this.AppendIfDifferent("level", properties.LevelId, defaultValue);

            bool subPopIsXTab = false;
            if (definitionContext != null && definitionContext.ContainsSubPopulation(properties.SubPopulationId))
            {
                ISubPopulation subPopulation = definitionContext.GetSubPopulation(properties.SubPopulationId);
                // Ids at or below -10000 mark sub populations defined inline in the cross tab;
                // those are written as a nested JSON object instead of an id.
                if (subPopulation != null && subPopulation.Id <= -10000)
                {
                    // Escaping is turned off because the value is already JSON text and must not
                    // be quoted.
                    this.Append("subPopulation", ((IJSONTransformableVerbosable)subPopulation).ToJSON(true), false);
                    subPopIsXTab = true;
                }
            }

            if (!subPopIsXTab)
            {
                // In ZeroValue mode -1 is the default for sub population, so it is left out of the
                // output.
                int subPopDefaultValue = compare == eJSONItemPropertyCompare.ZeroValue ? -1 : -10;
                this.AppendIfDifferent("subPopulation", properties.SubPopulationId, subPopDefaultValue);
            }

            int weightingDefaultValue = compare == eJSONItemPropertyCompare.ZeroValue ? -1 : -10;
            AppendIfDifferent("weighting", properties.WeightingId, weightingDefaultValue);

            bool universeIsXTab = false;
            if (definitionContext != null && definitionContext.ContainsSubPopulation(properties.UniverseId))
			{
                ISubPopulation universe = definitionContext.GetSubPopulation(properties.UniverseId);
                if (universe != null && universe.Id <= -10000) 
                {
                    this.Append("universe", ((IJSONTransformableVerbosable)universe).ToJSON(true), false);
                    universeIsXTab = true;
				}
			}
			
			if (!universeIsXTab)
			{
                // The universe default differs from the sub population default: -2 rather than -1.
                int universeDefaultValue = compare == eJSONItemPropertyCompare.ZeroValue ? -2 : -10;
				this.AppendIfDifferent("universe", properties.UniverseId, universeDefaultValue);
			}
        }

        /// <summary>
        /// Builds the json string
        /// </summary>
        /// <returns>A json string</returns>
        public override string ToString()
        {
            string open = _wrapWithBrackets ? "[" : "";
            string close = _wrapWithBrackets ? "]" : "";
            return open + _json + close;
        }
        #endregion

        /// <summary>
        /// Escapes the given Javascript string for use in a Json string
        /// </summary>
        /// <param name="text">The string to convert</param>
        /// <returns>The string with escaped sequences</returns>
        public static string EscapeJavascript(string text)
        {
            string s = text;
            s = s.Replace("\\", "\\\\");
            s = s.Replace("\"", "\\\"");
            s = s.Replace("\r", "\\r");
            s = s.Replace("\n", "\\n");
            s = s.Replace("\t", "\\t");
            // Trimming runs after the escapes, so leading and trailing whitespace in the value is
            // dropped; a null text throws.
            s = s.Trim();
            return s;
        }
    }
}
