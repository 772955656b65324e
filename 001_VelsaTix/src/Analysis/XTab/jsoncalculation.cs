/*
 * Defines string constants that name the keys of a calculation's JSON description. A trailing
 * comment on each constant gives the kind of value expected under that key. eJSONCalculation
 * covers the top-level keys, plus the keys used inside the ranking object and inside each
 * conditional-formatting array entry. eJSONNumberFormatting covers the keys inside the
 * number-formatting object. No JSON is read or written here; code that writes and code that reads
 * calculations can share these names so both spell the keys alike.
 */
namespace Analysis.XTab 
{
  /// <summary>
  /// Sealed and holding only const members, so it serves purely as a catalogue of key names.
  /// Changing a value renames the JSON key, and the new name would no longer match JSON written
  /// under the old one.
  /// </summary>
  public sealed class eJSONCalculation
  {
    public const string DIMENSION = "dimension";                                 // object

    public const string TABLE = "table";                                         // codeToAssign 
    public const string CHART = "chart";                                         // codeToAssign 
    public const string CODE = "code";                                           // string 
    public const string HIDDEN = "hidden";                                       // boolean
    public const string DISPLAY_AT_INTERSECTION = "displayAtIntersection";       // boolean
    public const string DISPLAY_IN_ROWS = "displayInRows";                       // L3
    public const string DISPLAY_IN_COLUMNS = "displayInColumns";                 // L3
    public const string TOTAL_IMPLICIT = "totalImplicit";                        // L3
    public const string TOTAL_IN_ROWS = "totalInRows";                           // L3 codeToAssign
    public const string TOTAL_IN_COLUMNS = "totalInColumns";                     // L3 codeToAssign

    /// <summary>
    /// The RANKING_ keys that follow belong inside the ranking object. RANKING_DIGITS has the same
    /// text as eJSONNumberFormatting.DIGITS, so the two can only be told apart by the object that
    /// contains them.
    /// </summary>
    public const string RANKING = "ranking";                                     // object
    public const string RANKING_ACTIVE = "active";                               // boolean
    public const string RANKING_ORIENTATION = "orientation";                     // codeToAssign
    public const string RANKING_DIGITS = "digits";                               // int
    public const string RANKING_ASCENDING = "ascending";                         // boolean

    /// <summary>
    /// The CF_ keys below name the fields of each element in this array.
    /// </summary>
    public const string CONDITIONAL_FORMATTINGS = "conditionalFormattings";      // array
    public const string CF_CONDITION = "condition";                              // string (XIF)
    public const string CF_EXTEND_TO = "extend";                                 // id, codeToAssign[]
    public const string CF_TOTAL_ROW = "totalRow";                               // id, codeToAssign[]
    public const string CF_TOTAL_COLUMN = "totalColumn";                         // id, codeToAssign[]
    public const string CF_CROSS_TAB = "crossTab";                               // id  
    public const string CF_VALUES = "values";                                    // id, FONT_STYLE, FONT, COLOR, BACKGROUND, POS_ICON, NEG_ICON

    public const string NUMBER_FORMATTING = "numberFormatting";                  // object
    public const string ADVANCED_OPTIONS = "advancedOptions";                    // object 
  }

  /// <summary>
  /// This is where we save the format mask
  /// </summary>
  public sealed class eJSONNumberFormatting
  {
    // Number formatting options
    public const string DIGITS = "digits";                                       // int
    public const string PERCENT_SIGN = "percentSign";                            // boolean
    public const string PARENTHESIS = "parenthesis";                             // boolean
    public const string REPLACE_ZERO_BY = "replaceZeroBy";                       // string
    public const string REPLACE_SMALL_BY = "replaceSmallBy";                     // string
  }
}
