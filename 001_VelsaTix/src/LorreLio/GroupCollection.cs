using System;
using System.Collections.Generic;
using TelneNo;

namespace LorreLio
{
	public class GroupCollection : DbObjectCollectionBase
	{
		private int m_nCompanyId;

		public GroupCollection()
			: base()
		{
			Init();
		}

		public GroupCollection(Int32 CompanyId)
		{
			m_nCompanyId = CompanyId;

			Init();
		}

		private void Init()
		{
			Init("AV_Groups", "GroupId", "GroupName");
			// A nonzero company id loads only that company's groups with isDeleted 0, sorted by
			// GroupName; zero, as the parameterless constructor leaves it, calls Load(false)
			// instead.
			if (m_nCompanyId != 0)
			{
				string strReq = "SELECT * FROM [AV_Groups] WHERE [CompanyId]=" + m_nCompanyId +
								" AND [isDeleted]=0 ORDER BY [GroupName]";
				Load(strReq);
			}
			else
			{
				Load(false);
			}

			// Each loaded entry is wrapped in a Group so that the typed indexer's cast succeeds.
			for (int i = 0; i < Count; i++)
			{
				List[i] = new Group((DbObjectComposite) List[i]);
			}
		}

		/// <summary>
		/// Hides the base indexer so callers get a Group without casting.
		/// </summary>
		public new Group this[int Index]
		{
			get { return (Group) (List[Index]); }
			set { List[Index] = value; }
		}
	}
}
