/*
 * Checks JSON syntax by reading the whole text, as UTF-8 bytes, through the XML reader that
 * JsonReaderWriterFactory builds. The first XmlException becomes an InvalidJSONFormatException,
 * which LastException then returns.
 */
using System;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using VelsaTix.Exceptions;

namespace VelsaTix.Layout
{
    /// <summary>
    /// Checks that a text is well-formed JSON; the reason of the last failure is kept in
    /// LastException.
    /// </summary>
    public static class JSONValidator
    {
        /// <summary>
        /// Per thread, so each thread reads the result of its own last Validate.
        /// </summary>
        [ThreadStatic]
        private static Exception _lastException;

        public static Exception LastException
        {
            get { return _lastException; }
        }

        public static bool Validate(string json)
        {
            // Cleared first, so a success does not leave an older failure behind.
            _lastException = null;
            if (string.IsNullOrEmpty(json))
            {
                _lastException = new InvalidJSONFormatException("The text is empty");
                return false;
            }
            try
            {
                using (var reader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(json), XmlDictionaryReaderQuotas.Max))
                {
                    while (reader.Read())
                    {
                    }
                }
                return true;
            }
            catch (XmlException ex)
            {
                _lastException = new InvalidJSONFormatException(ex.Message);
                return false;
            }
        }
    }
}
