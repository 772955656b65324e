/*
 * Builds an allow-list for HTML filtering: tag names mapped to their permitted attributes, each
 * attribute mapped to a set of permitted value suffixes, plus a list of permitted URL protocols.
 * The constructor fills in built-in defaults. Load discards them and rebuilds both collections
 * from an XML file, and Save writes the same layout back through ToXml. HTML is a three-level
 * structure: lowercase tag → Hashtable of attribute name → Hashtable whose keys are the allowed
 * suffixes (each mapped to true). An attribute with an empty inner table lists no suffixes.
 */
using System;
using System.Collections;
using System.Linq;
using System.Xml;
using VelsaTix.Core;

namespace VelsaTix.Security.XSS
{
	public class AllowedElements
	{
		/// <summary>
		/// These element and attribute names are shared by Load and the XML writers, so files
		/// written by Save can be read back by Load.
		/// </summary>
		private const string XmlNameAllowedElements = "AllowedElements";
		private const string XmlNameAllowedHTML = "AllowedHtmlTags";
		private const string XmlNameAllowedProtocol = "AllowedProtocols";

		private const string XmlNameHTMLTag = "HtmlTag";
		private const string XmlNameAttributes = "HtmlAtt";
		private const string XmlNameAttributesExtension = "HtmlAttExt";

		private const string XmlNameProtocol = "Protocol";

		private const string XmlAttName = "name";

		public AllowedElements()
		{
			// Both collections must exist before the Init methods run, because those methods add
			// to them.
			Protocols = new ArrayList();
			HTML = new Hashtable();

			InitDefaultHtml();
			InitDefaultProtocol();
		}

		private void InitDefaultProtocol()
		{
			Protocols.Add("http");
			Protocols.Add("https");
		}

		private void InitDefaultHtml()
		{
			// Each tag below gets its own deep copy of these three attributes, so changing one
			// tag's attributes does not affect another tag; "br" gets none at all.
			Hashtable hashCommon = new Hashtable
			                       	{
			                       		{"title", new Hashtable()},
			                       		{"class", new Hashtable()},
			                       		{"style", new Hashtable()}
			                       	};
			HTML.Add("h1", CloneHash(hashCommon));
			HTML.Add("h2", CloneHash(hashCommon));
			HTML.Add("h3", CloneHash(hashCommon));
			HTML.Add("h4", CloneHash(hashCommon));
			HTML.Add("h5", CloneHash(hashCommon));
			HTML.Add("h6", CloneHash(hashCommon));
			HTML.Add("blockquote", CloneHash(hashCommon));
			HTML.Add("pre", CloneHash(hashCommon));
			HTML.Add("code", CloneHash(hashCommon));
			HTML.Add("b", CloneHash(hashCommon));
			HTML.Add("strong", CloneHash(hashCommon));
			HTML.Add("i", CloneHash(hashCommon));
			HTML.Add("em", CloneHash(hashCommon));
			HTML.Add("u", CloneHash(hashCommon));
			HTML.Add("br", new Hashtable());
			HTML.Add("strike", CloneHash(hashCommon));
			HTML.Add("sub", CloneHash(hashCommon));
			HTML.Add("sup", CloneHash(hashCommon));
			HTML.Add("del", CloneHash(hashCommon));
			HTML.Add("ul", CloneHash(hashCommon));
			HTML.Add("ol", CloneHash(hashCommon));
			HTML.Add("li", CloneHash(hashCommon));
			HTML.Add("hr", CloneHash(hashCommon));

			// The "a" tag adds href, whose table joins document and image extensions with
			// top-level domain suffixes, and target, which has no suffixes.
			Hashtable hashA = CloneHash(hashCommon);
			Hashtable fileExtension = new Hashtable();

			AddAttributeExtension(ref fileExtension, ".asp");
			AddAttributeExtension(ref fileExtension, ".aspx");
			AddAttributeExtension(ref fileExtension, ".gif");
			AddAttributeExtension(ref fileExtension, ".html,.htm");
			AddAttributeExtension(ref fileExtension, ".jpeg,.jpg");
			AddAttributeExtension(ref fileExtension, ".pdf");
			AddAttributeExtension(ref fileExtension, ".php");
			AddAttributeExtension(ref fileExtension, ".png");

			// All domain extensions can be consulted here : http://dev.requestpolicy.com/domain-extensions
			AddAttributeExtension(ref fileExtension, ".ac,.ad,.ae,.aero,.af,.ag,.ai,.al,.am,.an,.ao,.aq,.ar,.arpa,.as,.asia,.at,.au,.aw,.ax,.az,.ba,.bb,.bd,.be,.bf,.bg,.bh,.bi,.biz,.bj,.bm,.bn,.bo,.br,.bs,.bt,.bv,.bw,.by,.bz,.ca,.cat,.cc,.cd,.cf,.cg,.ch,.ci,.ck,.cl,.cm,.cn,.co,.com,.coop,.cr,.cu,.cv,.cx,.cy,.cz,.de,.dj,.dk,.dm,.do,.dz,.ec,.edu,.ee,.eg,.er,.es,.et,.eu,.fi,.fj,.fk,.fm,.fo,.fr,.ga,.gb,.gd,.ge,.gf,.gg,.gh,.gi,.gl,.gm,.gn,.gov,.gp,.gq,.gr,.gs,.gt,.gu,.gw,.gy,.hk,.hm,.hn,.hr,.ht,.hu,.id,.ie,.il,.im,.in,.info,.int,.io,.iq,.ir,.is,.it,.je,.jm,.jo,.jobs,.jp,.ke,.kg,.kh,.ki,.km,.kn,.kp,.kr,.kw,.ky,.kz,.la,.lb,.lc,.li,.lk,.lr,.ls,.lt,.lu,.lv,.ly,.ma,.mc,.md,.me,.mg,.mh,.mil,.mk,.ml,.mm,.mn,.mo,.mobi,.mp,.mq,.mr,.ms,.mt,.mu,.museum,.mv,.mw,.mx,.my,.mz,.na,.name,.nc,.ne,.net,.nf,.ng,.ni,.nl,.no,.np,.nr,.nu,.nz,.om,.org,.pa,.pe,.pf,.pg,.ph,.pk,.pl,.pm,.pn,.pr,.pro,.ps,.pt,.pw,.py,.qa,.re,.ro,.rs,.ru,.rw,.sa,.sb,.sc,.sd,.se,.sg,.sh,.si,.sj,.sk,.sl,.sm,.sn,.so,.sr,.st,.su,.sv,.sy,.sz,.tc,.td,.tel,.tf,.tg,.th,.tj,.tk,.tl,.tm,.tn,.to,.tp,.tr,.travel,.tt,.tv,.tw,.tz,.ua,.ug,.uk,.um,.us,.uy,.uz,.va,.vc,.ve,.vg,.vi,.vn,.vu,.wf,.ws,.ye,.yt,.yu,.za,.zm,.zw");

			// Every key added to fileExtension above must be unique, because Hashtable.Add throws
			// on a duplicate suffix.
			hashA.Add("href", fileExtension);
			hashA.Add("target", new Hashtable());
			HTML.Add("a", hashA);

			Hashtable hashP = CloneHash(hashCommon);
			hashP.Add("align", new Hashtable());
			HTML.Add("p", hashP);

			Hashtable hashImg = CloneHash(hashCommon);
			Hashtable hashImgFileExtension = new Hashtable();

			AddAttributeExtension(ref hashImgFileExtension, ".gif");
			AddAttributeExtension(ref hashImgFileExtension, ".jpeg,.jpg");
			AddAttributeExtension(ref hashImgFileExtension, ".png");
			AddAttributeExtension(ref hashImgFileExtension, ".aspx");
			hashImg.Add("src", hashImgFileExtension);
			hashImg.Add("alt", new Hashtable());
			hashImg.Add("align", new Hashtable());
			hashImg.Add("width", new Hashtable());
			hashImg.Add("height", new Hashtable());
			HTML.Add("img", hashImg);

			// div and span are given the same Hashtable instance, so an attribute added to one
			// later also appears under the other.
			Hashtable hashDiv = CloneHash(hashCommon);
			hashDiv.Add("align", new Hashtable());
			hashDiv.Add("width", new Hashtable());
			hashDiv.Add("height", new Hashtable());
			HTML.Add("div", hashDiv);
			HTML.Add("span", hashDiv);

			Hashtable hashTable = CloneHash(hashCommon);
			hashTable.Add("cellpadding", new Hashtable());
			hashTable.Add("cellspacing", new Hashtable());
			hashTable.Add("border", new Hashtable());
			hashTable.Add("width", new Hashtable());
			hashTable.Add("height", new Hashtable());

			HTML.Add("table", hashTable);
			HTML.Add("thead", CloneHash(hashCommon));
			HTML.Add("tbody", CloneHash(hashCommon));
			HTML.Add("tfoot", CloneHash(hashCommon));
			HTML.Add("colgroup", CloneHash(hashCommon));
			HTML.Add("caption", CloneHash(hashCommon));
			HTML.Add("tr", CloneHash(hashCommon));

			// td, th and col likewise share one attribute table instance.
			Hashtable hashCell = CloneHash(hashCommon);
			hashCell.Add("colspan", new Hashtable());
			hashCell.Add("rowspan", new Hashtable());
			HTML.Add("td", hashCell);
			HTML.Add("th", hashCell);
			HTML.Add("col", hashCell);

			// XmlAttName supplies the attribute key "name" here; font does not start from
			// hashCommon, so it has style but not title or class.
			HTML.Add("font", new Hashtable
			                	{
			                		{"align", new Hashtable()},
			                		{"valign", new Hashtable()},
			                		{"color", new Hashtable()},
			                		{"autofit", new Hashtable()},
			                		{"format", new Hashtable()},
			                		{"hidden", new Hashtable()},
			                		{"indent", new Hashtable()},
			                		{"locked", new Hashtable()},
			                		{XmlAttName, new Hashtable()},
			                		{"orientation", new Hashtable()},
			                		{"shrinktofit", new Hashtable()},
			                		{"size", new Hashtable()},
			                		{"style", new Hashtable()},
			                		{"underline", new Hashtable()},
			                		{"width", new Hashtable()},
			                		{"height", new Hashtable()},
			                		{"wrap", new Hashtable()}
			                	});
		}

		/// <summary>
		/// Copies recursively: where TypeUtil.IsHash holds, the value is cast to Hashtable and
		/// cloned again; any other value is placed into the new table as the same object.
		/// </summary>
		private static Hashtable CloneHash(Hashtable hash)
		{
			var newHash = new Hashtable();
			foreach (var key in hash.Keys)
			{
				newHash.Add(key, TypeUtil.IsHash(hash[key]) ? CloneHash((Hashtable)hash[key]) : hash[key]);
			}
			return newHash;
		}

		/// <summary>
		/// Splits a comma-separated list and adds each piece as a key mapped to true, e.g.
		/// ".jpeg,.jpg" adds ".jpeg" and ".jpg"; an empty piece or a duplicate key makes
		/// Hashtable.Add throw.
		/// </summary>
		private static void AddAttributeExtension(ref Hashtable hTable, String value)
		{
			char[] tokenDelimiters = { ',' };

			var fileExtension = value.Split(tokenDelimiters);
			foreach (var extension in fileExtension)
			{
				hTable.Add(extension, true);
			}
		}

		public Hashtable HTML { get; private set; }

		public ArrayList Protocols { get; private set; }

		/// <summary>
		/// Registers a tag with no allowed attributes.
		/// </summary>
		public void AddHtml(String tag)
		{
			AddHtml(tag, new Hashtable());
		}

		/// <summary>
		/// The tag is lowercased before the lookup and the store, so "IMG" replaces the "img" entry
		/// rather than adding a second one; attribute names in the table are stored as given.
		/// </summary>
		public void AddHtml(String tag, Hashtable attributes)
		{
			if (HTML.ContainsKey(tag.ToLower()))
			{
				HTML[tag.ToLower()] = attributes;
			} else
			{
				HTML.Add(tag.ToLower(), attributes);
			}
		}

		public Boolean Load(String filePath)
		{
			// Both collections are cleared first, so an early false return, or an exception from
			// doc.Load, leaves them empty rather than holding the defaults.
			HTML = new Hashtable();
			Protocols = new ArrayList();

			var doc = new XmlDocument();
			// With no resolver, the parser does not fetch external DTDs or entities named in the
			// file.
			doc.XmlResolver = null;
			doc.Load(filePath);

			if (doc.DocumentElement != null)
			{
				// The indexer returns null when no element of that name exists, which the next
				// line treats as a failed load; only the first matching element is read.
				var HTMLAllowedElements = doc.DocumentElement.GetElementsByTagName(XmlNameAllowedHTML)[0];
				if (HTMLAllowedElements == null) return false;
				for (int i = 0; i < HTMLAllowedElements.ChildNodes.Count; i++)
				{
					AddHtmlFromXmlNode(HTMLAllowedElements.ChildNodes[i]);
				}
			}

			if (doc.DocumentElement != null)
			{
				var protocolAllowedElements = doc.DocumentElement.GetElementsByTagName(XmlNameAllowedProtocol)[0];
				if (protocolAllowedElements == null) return false;
				for (int i = 0; i < protocolAllowedElements.ChildNodes.Count; i++)
				{
					var childNode = protocolAllowedElements.ChildNodes[i];
					// Child nodes that are not Protocol elements, such as comments or whitespace
					// nodes, are skipped.
					if (childNode.Name != XmlNameProtocol)
						continue;

					if (childNode.Attributes != null
						&& childNode.Attributes[XmlAttName] != null)
						Protocols.Add(childNode.Attributes[XmlAttName].Value.ToLower());
				}
			}

			return true;
		}

		private void AddHtmlFromXmlNode(XmlNode xmlNode)
		{
			// Only HtmlTag elements with a name attribute are used.
			if (xmlNode.Name != XmlNameHTMLTag) return;
			if (xmlNode.Attributes == null || xmlNode.Attributes[XmlAttName] == null) return;
			// The duplicate check uses the name as written, while AddHtml stores it lowercased, so
			// a repeat with different casing reaches AddHtml and replaces the earlier entry.
			if (HTML.ContainsKey(xmlNode.Attributes[XmlAttName].Value)) return;

			var hashAtt = new Hashtable();
			for (int i = 0; i < xmlNode.ChildNodes.Count; i++)
			{
				var node = xmlNode.ChildNodes[i];
				if (node.Name != XmlNameAttributes)
					continue;

				if (node.Attributes == null || node.Attributes[XmlAttName] == null)
					continue;

				// A repeated HtmlAtt name within one tag keeps the first occurrence; HtmlAttExt
				// duplicates are skipped the same way.
				if (hashAtt.ContainsKey(node.Attributes[XmlAttName].Value))
					continue;

				var hashExtAtt = new Hashtable();
				if (node.HasChildNodes)
				{
					for (int j = 0; j < node.ChildNodes.Count; j++)
					{
						var extNode = node.ChildNodes[j];
						if (extNode.Name != XmlNameAttributesExtension)
							continue;

						if (extNode.Attributes == null || extNode.Attributes[XmlAttName] == null)
							continue;

						if (hashExtAtt.ContainsKey(extNode.Attributes[XmlAttName].Value))
							continue;

						// Extensions are stored with value true, matching the layout built by
						// AddAttributeExtension.
						hashExtAtt.Add(extNode.Attributes[XmlAttName].Value, true);
					}
				}
				hashAtt.Add(node.Attributes[XmlAttName].Value, hashExtAtt);
			}
			// Goes through AddHtml so the tag key ends up lowercase.
			AddHtml(xmlNode.Attributes[XmlAttName].Value, hashAtt);
		}

		public void Save(string filePath)
		{
			try
			{
				// The file is overwritten (append is false) and written as UTF-8; any failure
				// while opening or writing is ignored and Save returns normally.
				var sw = new System.IO.StreamWriter(filePath, false, System.Text.Encoding.UTF8);
				sw.Write(ToXml());
				sw.Close();
			}
			catch
			{
				// Not important
			}
		}

		/// <summary>
		/// The output is a single string with no XML declaration and no line breaks, in the element
		/// layout that Load reads.
		/// </summary>
		private string ToXml()
		{
			String result = "<AllowedElements>";

			#region AllowedHTML

			result += "<AllowedHtmlTags>";
			result += GetXmlOfHtmlTags();
			result += "</AllowedHtmlTags>";

			#endregion

			#region AllowedProtocol

			result += "<AllowedProtocols>";
			result += GetXmlOfProtocols();
			result += "</AllowedProtocols>";

			#endregion

			return result + "</AllowedElements>";
		}

		private string GetXmlOfHtmlTags()
		{
			var result = string.Empty;
			// Output order follows Hashtable enumeration, not the order in which tags were added.
			foreach (var key in HTML.Keys)
			{
				var strTag = key.ToString();
				result += "<" + XmlNameHTMLTag +" " + XmlAttName+"=\"" + strTag + "\"";
				var hashAtt = (Hashtable)HTML[key];
				// A tag with no attributes becomes a self-closing element, e.g. br gives <HtmlTag
				// name="br"/>.
				if (hashAtt.Count == 0)
				{
					result += "/>";
				} else
				{
					result += ">";
					result += GetXmlOfAttributes(hashAtt);
					result += "</" + XmlNameHTMLTag + ">";
				}
			}

			return result;
		}

		private string GetXmlOfAttributes(Hashtable hashAttributes)
		{
			var result = string.Empty;

			foreach (var key in hashAttributes.Keys)
			{
				var strAtt = key.ToString();
				result += "<" + XmlNameAttributes + " " + XmlAttName + "=\"" + strAtt + "\"";
				var hashExtensions = (Hashtable)hashAttributes[key];
				// Attributes with no extensions are self-closing; otherwise their extensions are
				// nested as HtmlAttExt children.
				if (hashExtensions.Count == 0)
				{
					result += "/>";
				} else
				{
					result += ">";
					result += GetXmlOfAttExtensions(hashExtensions);
					result += "</" + XmlNameAttributes + ">";
				}
			};

			return result;
		}

		/// <summary>
		/// Only the keys are written; the true values are not stored in the file, and Load
		/// recreates them.
		/// </summary>
		private static string GetXmlOfAttExtensions(IDictionary hashExtensions)
		{
			return hashExtensions.Keys.Cast<Object>()
				.Select(key => key.ToString())
				.Aggregate(string.Empty,
				           (current, strAtt) => current + "<" + XmlNameAttributesExtension + " " +XmlAttName+"=\"" + strAtt + "\"" + "/>");
		}

		/// <summary>
		/// Each protocol becomes &lt;Protocol name="..."/&gt;, using ToString on each list item.
		/// </summary>
		private string GetXmlOfProtocols()
		{
			return Protocols.Cast<Object>()
				.Select(t => t.ToString())
				.Aggregate(string.Empty,
				           (current, strProtocol) => current + "<"+ XmlNameProtocol +" "+XmlAttName+"=\"" + strProtocol + "\"" + "/>");
		}
	}
}
