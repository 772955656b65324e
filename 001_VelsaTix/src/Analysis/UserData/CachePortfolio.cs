using System;
using System.Collections;
using System.Text;
using System.IO;

using MelveZo;
using VelreNix.Cryptography;
using Analysis.XTab;

namespace Analysis.UserData
{
	/// <summary>Cross tabulation cache for a portfolio.</summary>
	[System.CLSCompliant(false)]
	public class CachePortfolio : ICachePortfolio, IExceptionnable
	{
		/// <summary>Temporary file name.</summary>
		public const string FILE_NAME = "pCache.xml";

		/// <summary>Xml tag for the cache.</summary>
		private const string XML_ROOT = "Cache";
		/// <summary>Xml attribute for the cache identifier.</summary>
		private const string XML_ATT_PORTFOLIO_ID = "id";
		/// <summary>Xml attribute for the removable flag of the cache.</summary>
		private const string XML_ATT_REMOVABLE = "r";
		
		private int m_nPortfolioId;
		private bool m_isRemovable;
		private ArrayList m_arrItems = new ArrayList();
		private System.Exception m_MyLastException;

		/// <summary>Default constructor.</summary>
		/// <param name="PortfolioId">Portfolio identifier.</param>
		public CachePortfolio(int PortfolioId)
		{
			m_nPortfolioId = PortfolioId;
		}

		/// <summary>Loads the cache from a file.</summary>
		/// <param name="FileName">The name of the file to load.</param>
		public CachePortfolio(string FileName)
		{
			// A missing file leaves an empty cache with portfolio id 0 and IsRemovable false,
			// since the default is only set when a Cache tag is read.
			if (!File.Exists(FileName)) return;
            IXmlParser doc = XmlParserFactory.CreateFromFile(FileName);

			while (doc.MoveNext())
			{
				if (doc.Current.Type == eXmlNodeType.Element)
				{
					switch (doc.Current.Name)
					{
						// The Cache tag must come before any item tag, because each item is built
						// with the portfolio id known at that moment.
						case XML_ROOT:
							// Get the portfolio identifier from the Cache tag

							if (doc.Current.Attributes.Contains(XML_ATT_PORTFOLIO_ID))
							{
								m_nPortfolioId = Converter.ToInt(doc.Current.Attributes[XML_ATT_PORTFOLIO_ID].Value);
							}
							// A Cache tag without the "r" attribute counts as removable.
							m_isRemovable = true;
							if (doc.Current.Attributes.Contains(XML_ATT_REMOVABLE))
							{
								m_isRemovable = Converter.ToBoolean(doc.Current.Attributes[XML_ATT_REMOVABLE].Value);
							}
							break;
						case CachePortfolioItem.XML_ITEM:
							// Items are appended in file order, so indexes match the order in
							// which ToXml wrote them.
							Add(new CachePortfolioItem(m_nPortfolioId, doc.Current));
							break;
					}
				}
			}
		}

		#region ICachePortfolio members

		/// <summary>Adds a cross-tabulation item in the cache.</summary>
		/// <param name="Item">The cross-tabulation item that you want to save.</param>
		public void Add(ICachePortfolioItem Item)
		{
			m_arrItems.Add(Item);
		}
		/// <summary>Gets the cross-tabulation item definition according to its index.</summary>
		/// <param name="Index">The index of the item that you want to get.</param>
		/// <returns>The cross-tabulation item definition at the specified index.</returns>
		public ICachePortfolioItem this[int Index]
		{
			get
			{
				return (ICachePortfolioItem)m_arrItems[Index];
			}
			set
			{
				m_arrItems[Index] = value;
			}
		}
		/// <summary>Gets the number of saved cross-tabulation items.</summary>
		/// <value>The number of saved cross-tabulation items.</value>
		public int Count
		{
			get
			{
				return m_arrItems.Count;
			}
		}
		/// <summary>Gets the xml representation of the cross-tabulation items cached.</summary>
		/// <returns>The xml representation of the cross tabulation items cached.</returns>
		public string ToXml()
		{
			StringBuilder strb = new StringBuilder();
			// The removable flag is written through Converter.ToInt rather than as "True" or
			// "False", and the constructor reads it back with Converter.ToBoolean.
			strb.Append("<" + XML_ROOT + " " + XML_ATT_PORTFOLIO_ID + "=\"" + m_nPortfolioId + "\" " + XML_ATT_REMOVABLE + "=\"" + Converter.ToInt(m_isRemovable) + "\">");
			for (int i = 0; i < m_arrItems.Count; i++)
			{
				strb.Append(this[i].ToXml());
			}
			strb.Append("</" + XML_ROOT + ">");
			return strb.ToString();
		}
		/// <summary>Gets the index of an item.</summary>
		/// <param name="ItemId">The identifier of the item.</param>
		/// <returns>The index of the item. -1 if the identifier is not found.</returns>
		public int IndexOf(int ItemId)
		{
			// This is a linear scan that returns the first match, so when two items share an
			// identifier the later one is never found.
			for (int i = 0; i < m_arrItems.Count; i++)
			{
				if (this[i].Id == ItemId)
				{
					return i;
				}
			}
			return -1;
		}
		/// <summary>Gets or sets if the file needs to be removed.</summary>
		public bool IsRemovable
		{
			get { return m_isRemovable; }
			set { m_isRemovable = value; }
		}

		#endregion ICachePortfolio members

		#region IExceptionnable members

		/// <summary>Gets the last exception.</summary>
		public System.Exception LastException
		{
			get { return m_MyLastException; }
		}
		#endregion IExceptionnable members

		/// <summary>Saves the cache to the temporary directory.</summary>
		/// <param name="Cache">The cache to save.</param>
		public static void SaveToDisk(ICachePortfolio Cache)
		{
			// The directory path is concatenated directly with the file name, so GetTempDirectory
			// must return a path that ends with a separator.
			string FileName = AppContext.GetTempDirectory() + FILE_NAME;
			SaveToDisk(Cache, FileName);
		}
		/// <summary>Saves the cache to a file.</summary>
		/// <param name="Cache">The cache to save.</param>
		/// <param name="FileName">The path of the file.</param>
		public static void SaveToDisk(ICachePortfolio Cache, string FileName)
		{
			// The writer replaces any existing file and writes UTF-8. If ToXml throws, the writer
			// is never closed.
			StreamWriter MyWriter = new StreamWriter(FileName, false, Encoding.UTF8);
			MyWriter.Write(Cache.ToXml());
			MyWriter.Close();
		}
		/// <summary>Loads the temporary cache.</summary>
		public static ICachePortfolio LoadFromDisk()
		{
			string FileName = AppContext.GetTempDirectory() + FILE_NAME;
			// A missing file returns null here, whereas the file constructor would return an empty
			// cache.
			if (!File.Exists(FileName)) return null;
			return new CachePortfolio(FileName);
		}
	}
}
