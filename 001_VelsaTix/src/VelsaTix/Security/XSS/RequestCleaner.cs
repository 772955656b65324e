/*
 * Removes markup from text that an AllowedElements description does not permit. DoClean deletes
 * NUL runs and re-escapes ampersands while keeping well-formed entities, then passes every
 * tag-like fragment and stray '>' to HtmlFormatter. HtmlFormatter drops unknown tags, encodes
 * malformed ones and rebuilds known tags with only their allowed attributes. src and href values
 * also go through scheme filtering against the Protocols list and a per-attribute file-extension
 * check. Clean(string) uses a static AllowedElements that InitDefaultAllowedElement replaces for
 * all later calls, while Clean(string, AllowedElements) bypasses it and a null table falls back to
 * a new default instance.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

namespace VelsaTix.Security.XSS
{
	public static class RequestCleaner
	{
		/// <summary>
		/// Shared by every caller of Clean(string) and created on first use if it is still null.
		/// </summary>
		private static AllowedElements _allowedElements =null;

		static RequestCleaner()
		{
			Version = "1.0.0";
		}

		public static void InitDefaultAllowedElement(AllowedElements allowedElements)
		{
			_allowedElements = allowedElements;
		}

		public static string Clean(string text)
		{
			if(_allowedElements==null)
			{
				InitDefaultAllowedElement(new AllowedElements());
			}
			return DoClean(text, _allowedElements);
		}

		public static string Clean(string text, AllowedElements allowedElements)
		{
			return DoClean(text, allowedElements);
		}

		private static string DoClean(string text, AllowedElements allowedElements)
		{
			if (allowedElements == null)
			{
				allowedElements = new AllowedElements();
			}

			string result = RemoveNull(text);
			result = RemoveJsEntities(result);
			result = FormatHtmlEntities(result);

			var formatter = new HtmlFormatter(allowedElements);
			MatchEvaluator callback = formatter.Clean;

			// Matches a '<' up to the next '>' or the end of input, or a lone '>'; text between
			// tags is left as is, so "a<b>c>d" yields the matches "<b>" and ">".
			result = RegReplace("(<[^>]*(>|$)|>)", callback, result);

			return result;
		}

		private static string RegReplace(string pattern, string replacement, string subject)
		{
			var regex = new Regex(pattern);
			return regex.Replace(subject, replacement);
		}

		private static string RegReplace(string pattern, MatchEvaluator replacement, string subject)
		{
			var regex = new Regex(pattern);
			return regex.Replace(subject, replacement);
		}

		private static string RemoveNull(string text)
		{
			string result = RegReplace(@"\0+", "", text);
			result = RegReplace(@"(\\\\0)+", "", result);
			return result;
		}

		private static string RemoveJsEntities(string text)
		{
			return RegReplace(@"%&\s*\{[^}]*(\}\s*;?|$)%", "", text);
		}

		private static string FormatHtmlEntities(string text)
		{
			// Every '&' is escaped and valid entities are then restored: named ones of 1 to 20
			// letters or digits starting with a letter, decimal ones through the callback, and
			// hexadecimal ones with two or four digits after leading zeros. For example "&#x0041;"
			// becomes "&#x41;" while "&#x4;" stays "&amp;#x4;".
			string result = text.Replace("&", "&amp;");
			result = RegReplace(@"&amp;([A-Za-z][A-Za-z0-9]{0,19});",
				@"&$1;", result);

			// Format number
			MatchEvaluator callback = FormatNumberHtmlEntities;
			result = RegReplace(@"&amp;#0*([0-9]{1,5});", callback, result);
			result = RegReplace(@"&amp;#([Xx])0*(([0-9A-Fa-f]{2}){1,2});", @"&#$1$2;", result);
			return result;
		}

		/// <summary>
		/// A match such as "&amp;amp;#0065;" is stripped to "0065" and returned as "&amp;#65;";
		/// values above 65535 stay escaped as "&amp;amp;#" followed by the digits.
		/// </summary>
		private static string FormatNumberHtmlEntities(Match match)
		{
			string value = match.Value.Replace("&amp;#", string.Empty);
			value = value.Replace(";", string.Empty);

			try
			{
				int result = Convert.ToInt32(value);
				return result > 65535 ? "&amp;#" + value : "&#" + result + ";";
			}
			catch
			{
				return "&amp;#" + value + ";";
			}
		}
		public static string Version { get; private set; }

		internal class HtmlFormatter
		{
			private readonly AllowedElements _innerAllowedElements;

			public HtmlFormatter(AllowedElements innerAllowedElements)
			{
				_innerAllowedElements = innerAllowedElements;
			}

			/// <summary>
			/// This is the MatchEvaluator DoClean uses; the match is either a '&lt;' fragment or a
			/// single '&gt;'.
			/// </summary>
			public string Clean(Match match)
			{
				return CleanString(match.Value);
			}

			private string CleanString(string value)
			{
				string str = value;
				// Only a lone '>' match can start with anything other than '<'.
				if (str.Substring(0, 1) != "<")
				{
					return "&gt;";
				}

				// A '<' without a closing '>' means the match ran to the end of input, so it is
				// encoded as text.
				if (str.IndexOf(">", StringComparison.Ordinal) == -1)
				{
					return HttpUtility.HtmlEncode(str);
				}

				// A second '<' means the first one never closed, so "<a <b>" becomes "&lt;a "
				// followed by the cleaned "<b>".
				if (str.IndexOf("<", 1, StringComparison.Ordinal) != -1)
				{
					int index = str.IndexOf("<", 1, StringComparison.Ordinal);
					string start = HttpUtility.HtmlEncode(str.Substring(0, index));
					string end = CleanString(str.Substring(index, str.Length - index));

					return start + end;
				}

				var regex = new Regex(@"^<\s*(/\s*)?([a-zA-Z0-9]+)([^>]*)>?$");

				if (!regex.IsMatch(str))
				{
					return HttpUtility.HtmlEncode(str);
				}

				string strSlash = string.Empty;
				string strAttributes = string.Empty;

				// Removing all angle brackets leaves text such as "/b" or "img src=x /"; the name
				// is split off at the first space character only.
				string strTag = str.Replace("<", string.Empty).Replace(">", string.Empty);
				if (strTag.Substring(0, 1) == @"/")
				{
					strSlash = @"/";
					strTag = strTag.Remove(0, 1);
				}

				string tagName = strTag;

				int indexOfWhiteSpace = strTag.IndexOf(" ", StringComparison.Ordinal);
				if (indexOfWhiteSpace > 0)
				{
					tagName = strTag.Substring(0, indexOfWhiteSpace);
					strAttributes = strTag.Substring(indexOfWhiteSpace + 1, strTag.Length - (indexOfWhiteSpace + 1));
				}

				// The table lookup uses the lowercased name, but the output keeps the input's
				// case, so "<B>" stays "<B>"; unknown tags are removed completely.
				if (!_innerAllowedElements.HTML.ContainsKey(tagName.ToLower()))
				{
					return string.Empty;
				}

				string resultTag = strSlash + tagName;
				// Closing tags are rebuilt bare and anything after the name is discarded.
				if(strSlash!=string.Empty)
				{
					return "<" + resultTag + ">";
				}

				return GetTag(tagName, strAttributes);
			}

			/// <summary>
			/// An attribute list ending in whitespace, '/' and optional whitespace marks a
			/// self-closing tag, written as " /". The tag's entry is cast to a Hashtable of allowed
			/// attribute names, and if it is empty all attributes are dropped.
			/// </summary>
			private string GetTag(string tagName, string attrList)
			{
				string strSpace = string.Empty;

				var regexAttrList = new Regex(@"\s/\s*$");

				if (regexAttrList.IsMatch(attrList))
				{
					strSpace = " /";
				}

				var htAtt = (Hashtable)_innerAllowedElements.HTML[tagName.ToLower()];

				if (htAtt.Count == 0)
				{
					return "<" + tagName + strSpace + ">";
				}

				ArrayList attArray = SplitAttributes(tagName, attrList);
				// Only parsed attributes whose lowercased name is allowed are kept, each prefixed
				// with a space, e.g. ` href="a.html"`.
				string querythis = attArray.Cast<Attr>()
					.Where(item => htAtt.ContainsKey(item.Name.ToLower()))
					.Aggregate(string.Empty, (current, item) => current + " " + item.ToString());

				// Clean bad char
				querythis = RegReplace(@"[<>]", string.Empty, querythis);

				return "<" + tagName + querythis + strSpace + ">";
			}

			/// <summary>
			/// Consumes attrList from left to right as a state machine: status 0 expects a name, 1
			/// expects '=' or whitespace, and 2 expects a value. A pass that matches nothing falls
			/// back to GetAttributeWithoutError, which always removes at least one character, so
			/// the loop ends. For example `href="a.html" hidden x=1` yields href, then a valueless
			/// hidden, then x.
			/// </summary>
			private ArrayList SplitAttributes(string tagName, string attrList)
			{
				var result = new ArrayList();

				string strAttrName = string.Empty;

				int status = 0;

				string modifiedAttrList = attrList;
				while (modifiedAttrList.Length > 0)
				{
					bool continueFunc = false;
					// search for the attribute's name
					if (status == 0)
					{
						var regexAttrList = new Regex(@"^([-a-zA-Z]+)");
						Match matchAttrList = regexAttrList.Match(modifiedAttrList);

						if (matchAttrList.Value != string.Empty)
						{
							strAttrName = matchAttrList.Value;
							continueFunc = true;
							status = 1;
							modifiedAttrList = RegReplace(@"^([-a-zA-Z]+)", string.Empty, modifiedAttrList);
						}
					}

					if (status == 1)
					{
						var regexEqual = new Regex(@"^\s*=\s*");
						Match matchEqual = regexEqual.Match(modifiedAttrList);

						if (matchEqual.Value != string.Empty)
						{
							continueFunc = true;
							status = 2;
							modifiedAttrList = RegReplace(@"^\s*=\s*", string.Empty, modifiedAttrList);
						}
						else
						{
							var regexWhiteSpace = new Regex(@"^\s+");
							Match matchWhiteSpace = regexWhiteSpace.Match(modifiedAttrList);
							if (matchWhiteSpace.Value != string.Empty)
							{
								continueFunc = true;
								status = 0;
								result.Add(new Attr(strAttrName, string.Empty, true));
								modifiedAttrList = RegReplace(@"^\s+", string.Empty, modifiedAttrList);
							}
						}
					}

					if (status == 2)
					{
						// The three patterns handle double-quoted, single-quoted and bare values,
						// each followed by whitespace, '/' or the end; the first match wins.
						string[] regexsForSearchAttributeValue = {@"^""([^""]*)""(\s+|/|$)",
															@"^'([^']*)'(\s+|/|$)",
															@"^([^\s\""']+)(\s+|/|$)"};

						foreach (var regexExpression in regexsForSearchAttributeValue)
						{
							var regex = new Regex(regexExpression);
							Match match = regex.Match(modifiedAttrList);
							if (match.Value != string.Empty)
							{
								continueFunc = true;
								status = 0;
								// Trimming, removing a trailing '/' and then one quote at each end
								// turns `'x.png'/` into x.png.
								string substring = match.Value.Trim();
								if (substring.Substring(substring.Length - 1, 1)==@"/")
								{
									substring = substring.Remove(substring.Length-1, 1);
								}
								if(substring.Length > 0 && (substring.Substring(0,1)==@"'" || substring.Substring(0,1)==@""""))
								{
									substring = substring.Remove(0, 1);
								}
								if(substring.Length > 0 && (substring.Substring(substring.Length-1, 1)==@"'" || substring.Substring(substring.Length - 1, 1) == @""""))
								{
									substring = substring.Remove(substring.Length - 1, 1);
								}
								if (strAttrName.ToLowerInvariant() == "src" || strAttrName.ToLowerInvariant() == "href")
								{
									substring = CleanProtocols(substring);
									substring = CleanExtension(tagName.ToLower(), strAttrName.ToLower(), substring);
								}

								// A value emptied by protocol or extension filtering drops the
								// whole attribute; otherwise it is re-quoted with inner double
								// quotes written as &quot;.
								if (substring != string.Empty)
								{
									substring = "\"" + substring.Replace("\"", "&quot;") + "\"";
									result.Add(new Attr(strAttrName, substring, false));
								}
								modifiedAttrList = RegReplace(regexExpression, string.Empty, modifiedAttrList);
								break;
							}
						}
					}

					if (continueFunc)
					{
						continue;
					}

					// For unparseable input, the current token is skipped together with any quoted
					// run and following whitespace, and parsing restarts at a name.
					modifiedAttrList = GetAttributeWithoutError(modifiedAttrList);
					status = 0;
				}

				// A name, alone or followed by '=', at the end of input is kept without a value.
				if (status == 1 || status == 2)
				{
					result.Add(new Attr(strAttrName, string.Empty, true));
				}

				return result;
			}

			private static string GetAttributeWithoutError(string value)
			{
				return RegReplace(@"^(""[^""]*(""|$)|'[^']*('|$)|\S)*\s*", string.Empty, value);
			}

			private string CleanProtocols(string value)
			{
				string str = RemoveNull(value);
				str = RegReplace(@"\xad+", string.Empty, str);

				// Seeding strOld with an extra character makes the loop body run at least once.
				string strOld = str + "a";
				// Repeats until nothing changes, so nested or repeated scheme prefixes such as
				// "java&#58;script:" are all handled.
				while (str != strOld)
				{
					strOld = str;
					MatchEvaluator callback = GetFormattedProtocol;
					str = RegReplace(@"^((&[^;]*;|[\sA-Za-z0-9])*)(:|&#58;|&#[Xx]3[Aa];)\s*", callback, str);
				}
				return str;
			}

			/// <summary>
			/// Follows tag, then attribute, then extension table, and returns the value unchanged
			/// if any level is absent or null. Otherwise the name after the last '\' (or else the
			/// last '/') is cut at '?' and then at '&amp;'. Its lowercased extension, dot included,
			/// must be a key: "/img/photo.JPG?x=1" gives ".jpg". A name without a dot is kept.
			/// </summary>
			private string CleanExtension(string tagName, string attName, string value)
			{
				if (!_innerAllowedElements.HTML.ContainsKey(tagName)) return value;
				var tagElement = _innerAllowedElements.HTML[tagName];
				if (tagElement == null) return value;
				var htAttElement = (Hashtable)tagElement;
				if (!htAttElement.ContainsKey(attName)) return value;
				var tagEle = htAttElement[attName];
				if (tagEle == null) return value;
				var htExtensionName = (Hashtable)tagEle;

				int indexOfBackSlash = value.LastIndexOf("\\", StringComparison.Ordinal) + 1;
				if (indexOfBackSlash == 0)
					indexOfBackSlash = value.LastIndexOf("/", StringComparison.Ordinal) + 1;
				if (indexOfBackSlash == -1) indexOfBackSlash = 0;
				string strContent = value.Substring(indexOfBackSlash, value.Length - indexOfBackSlash);

				int indexOfQuery = strContent.IndexOf("?", StringComparison.Ordinal);
				if (indexOfQuery != -1)
					strContent = strContent.Substring(0, indexOfQuery);

				indexOfQuery = strContent.IndexOf("&", StringComparison.Ordinal);
				if (indexOfQuery != -1)
					strContent = strContent.Substring(0, indexOfQuery);

				int indexOfDot = strContent.LastIndexOf(".", StringComparison.Ordinal);
				if (indexOfDot != -1)
				{
					string strExtensionName = strContent.Substring(indexOfDot, strContent.Length - indexOfDot);
					strExtensionName = strExtensionName.ToLower();
					if (!htExtensionName.ContainsKey(strExtensionName))
					{
						return string.Empty;
					}
				}

				return value;
			}

			private string GetFormattedProtocol(Match match)
			{
				// Numeric entities are decoded and whitespace, NULs, soft hyphens and colons are
				// removed before a case-insensitive comparison with Protocols. A hit returns the
				// normalized scheme plus ':', and a miss returns empty, which deletes the prefix.
				string strValue = DecodeEntities(match.Value);
				strValue = RegReplace(@"\s", string.Empty, strValue);
				strValue = RemoveNull(strValue);
				strValue = RegReplace(@"\xad+", string.Empty, strValue);
				strValue = strValue.Replace(":", string.Empty).ToLower();
				bool isExist = _innerAllowedElements.Protocols.Cast<object>().Any(t => strValue == t.ToString().ToLower());
				if (isExist)
				{
					return strValue + ":";
				}
				return string.Empty;
			}

			private string DecodeEntities(string value)
			{
				MatchEvaluator callback1 = ChrReplacement;
				string strResult = RegReplace("&#([0-9]+);", callback1, value);

				MatchEvaluator callback2 = ChrHexDecReplacement;
				strResult = RegReplace("&#[Xx]([0-9A-Fa-f]+);", callback2, strResult);
				return strResult;
			}

			private static string ChrReplacement(Match match)
			{
				return ((char)Convert.ToInt32(match.Groups[1].Value)).ToString(CultureInfo.InvariantCulture);
			}

			private static string ChrHexDecReplacement(Match match)
			{
				int intValue = int.Parse(match.Groups[1].Value, NumberStyles.HexNumber);
				return ((char)intValue).ToString(CultureInfo.InvariantCulture);
			}

			/// <summary>
			/// Holds one parsed attribute; values arrive already quoted from SplitAttributes, and
			/// valueless attributes render as the bare name.
			/// </summary>
			private struct Attr
			{
				public readonly string Name;
				private readonly string _value;
				private readonly bool _isValueLess;

				public Attr(string name, string value, bool isValueLess)
				{
					Name = name;
					_value = value;
					_isValueLess = isValueLess;
				}

				public override string ToString()
				{
					string result = Name;
					if (_isValueLess)
						return result;
					return Name + "=" + _value;
				}
			}
		}
	}
}
