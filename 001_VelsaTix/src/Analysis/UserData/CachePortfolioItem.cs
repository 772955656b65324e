using System;
using System.Data;

using MelveZo;
using TelneNo;
using VelreNix.Cryptography;
using Analysis.XTab;


namespace Analysis.UserData
{
	/// <summary>Item stored in the cache.</summary>
	[CLSCompliant(false)]
	public class CachePortfolioItem : ICachePortfolioItem
	{
		/// <summary>xml root tag name.</summary>
		public const string XML_ITEM = "item";
		/// <summary>xml root attribute identifier.</summary>
		private const string XML_ATT_ID = "id";
		/// <summary>xml root attribute name.</summary>
		private const string XML_ATT_NAME = "name";
		/// <summary>xml root attribute hash code.</summary>
		private const string XML_ATT_HASHCODE = "hash";
		/// <summary>xml root attribute input key.</summary>
		private const string XML_ATT_INPUT_KEY = "iKey";
		/// <summary>xml root attribute expiration date.</summary>
		private const string XML_ATT_EXPIRATION_DATE = "expDate";

		private int m_nPortfolioId;
		private int m_nItemId;
		private double m_nDate;
		private string m_strItemName = string.Empty;
		private string m_strHashCode = string.Empty;
		private IXTabResults m_MyResults;

		/// <summary>Default constructor.</summary>
		/// <param name="PortfolioId">Portfolio identifier.</param>
		public CachePortfolioItem(int PortfolioId)
		{
			m_nPortfolioId = PortfolioId;
		}
		/// <summary>Gets an item from the Xml definition.</summary>
		/// <param name="PortfolioId">Portfolio identifier.</param>
		/// <param name="Definition">Xml node definition of the cached file.</param>
		public CachePortfolioItem(int PortfolioId, IXmlNode Definition)
		{
			m_nPortfolioId = PortfolioId;
			// Every attribute is indexed without a Contains check, unlike the Cache tag, so each
			// item tag is expected to carry all five attributes.
			m_nItemId = Converter.ToInt(Definition.Attributes[XML_ATT_ID].Value);
			m_strItemName = Definition.Attributes[XML_ATT_NAME].Value;
			m_strHashCode = Definition.Attributes[XML_ATT_HASHCODE].Value;
			m_nDate = Converter.ToDouble(Definition.Attributes[XML_ATT_EXPIRATION_DATE].Value);
			// Only the input key is stored in the file, and the results object is rebuilt from it
			// through XTabFactory.
			m_MyResults = XTabFactory.GetResults(Definition.Attributes[XML_ATT_INPUT_KEY].Value);
		}

		#region ICachePortfolioItem members

		/// <summary>Item identifier.</summary>
		/// <value>The identifier of the item.</value>
		public int Id
		{
			get { return m_nItemId; }
			set { m_nItemId = value; }
		}
		/// <summary>Name of the cross-tabulation item.</summary>
		/// <value>The name of the item.</value>
		public string Name
		{
			get { return m_strItemName; }
			set { m_strItemName = value; }
		}
		/// <summary>String witch represent the inputs used that generate this cross tab (InDepth file names).</summary>
		/// <value>The concatenation of the input names.</value>
		public string HashCode
		{
			get { return m_strHashCode; }
			set { m_strHashCode = value; }
		}
		/// <summary>Expiration date.</summary>
		/// <value>The date when this item should be clear (OLE date).</value>
		public double ExpirationDate
		{
			get { return m_nDate; }
			set { m_nDate = value; }
		}
		/// <summary>Tells wether this item has expire.</summary>
		/// <returns>True if the file has expired or if the file has changed, false if it's still in the Cache.</returns>
		public bool IsExpire()
		{
			// The expiry is compared as an OLE Automation date in local time, so ExpirationDate
			// must be set with ToOADate on local time as well.
			double CurrentDate = DateTime.Now.ToOADate();
			// is the file has expire
			if (CurrentDate > m_nDate) return true;
			// Has the file has changed
			if (WasChange()) return true;
			// The file is still valid
			return false;
		}
		/// <summary>Tells wether the item has changed.</summary>
		/// <returns>True if hash code has changed.</returns>
		public bool WasChange()
		{
			// The hash is recomputed from the current title and definition in the database, so any
			// edit to either one makes the item expire.
			string strHashCode = CachePortfolioItem.GetHashCode(m_nPortfolioId, m_nItemId);
			// Compare HashCode
			if (m_strHashCode != strHashCode) return true;
			// same hashcode
			return false;
		}
		/// <summary>Gets the item definition in Xml.</summary>
		/// <returns>The Xml definition of the item.</returns>
		public string ToXml()
		{
			IXmlNode MyNode = new XmlParserNode();
			MyNode.Name = XML_ITEM;
			MyNode.Type = eXmlNodeType.Element;
			MyNode.IsSingleTag = true;
			MyNode.Attributes.Add(new XmlParserAttribute(XML_ATT_ID, m_nItemId.ToString()));
			MyNode.Attributes.Add(new XmlParserAttribute(XML_ATT_NAME, m_strItemName));
			MyNode.Attributes.Add(new XmlParserAttribute(XML_ATT_HASHCODE, m_strHashCode));
			// Results must be set before ToXml is called, because its InputKey is serialized here.
			MyNode.Attributes.Add(new XmlParserAttribute(XML_ATT_INPUT_KEY, m_MyResults.InputKey));
			// A decimal comma from the current culture is turned into a point, so the written
			// value always uses a point whatever the culture.
			MyNode.Attributes.Add(new XmlParserAttribute(XML_ATT_EXPIRATION_DATE, m_nDate.ToString().Replace(",", ".")));
			return MyNode.ToXml();
		}
		/// <summary>Cross-tabulation.</summary>
		/// <value>The cross tabulation.</value>
		public IXTabResults Results
		{
			get { return m_MyResults; }
			set { m_MyResults = value; }
		}
		#endregion ICachePortfolioItem members

		/// <summary>Calculate the Hash Code.</summary>
		/// <param name="PortfolioId">PortfolioId.</param>
		/// <param name="ItemId">ItemId.</param>
		/// <returns>The Hash value.</returns>
		public static string GetHashCode(int PortfolioId, int ItemId)
		{
			string strSQL = "SELECT FolderContentTitle,FolderContentDefinition " +
							"FROM AV_FolderContent " +
							"WHERE FolderContentId=" + ItemId +
							" AND FolderId=" + PortfolioId;
			Query MyQuery = QueryFactory.GetQuery();
			IDataReader Reader = MyQuery.GetReader(strSQL);

			// An empty string, not an exception, signals that the hash could not be computed.
			if (Reader == null) return string.Empty;
			
			string Title = string.Empty;
			string Definition = string.Empty;

			if (Reader.Read())
			{
				Title = Reader["FolderContentTitle"].ToString();
				Definition = Reader["FolderContentDefinition"].ToString();
			}
			Reader.Close();

			// Empty is returned when either field is missing, so a partial definition gets no
			// hash.
			if (Definition == string.Empty || Title == string.Empty) return string.Empty;

			// The two fields are joined without a separator, so for example "AB"+"C" and "A"+"BC"
			// give the same hash.
			string Expression = Title + Definition;

			//	Calculation the hash code
			CryptographyEngine crypto = new CryptographyEngine(CryptographyEngine.AlgorithmType.MD5);
			return crypto.Encrypt(Expression);
		}
	}
}
