namespace VelsaTix.Core
{
    /// <summary>
    /// The name under which this library's current set calls MelveZo.Converter.
    /// </summary>
    public class Converter : global::MelveZo.Converter
    {
        /// <summary>
        /// Reads an ISO 8601 date ("2016-03-31", "2016-03-31T14:05:00", with a "Z" or an offset).
        /// </summary>
        public static bool TryFromIsoDate(string value, out System.DateTime date)
        {
            return System.DateTime.TryParse(value, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.RoundtripKind, out date);
        }
    }
}
