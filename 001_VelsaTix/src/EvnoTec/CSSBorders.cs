/*
 * Extends a border with four per-side borders, indexed by ePosition, which start as copies of the
 * shorthand's own values and can each be replaced.
 */
using System;
using System.Collections;

namespace EvnoTec
{
	
	[Serializable()]
	public class CSSBorders : CSSBorder, ICSSBorders
	{
		public enum ePosition{ Left = 0, Right = 1, Top = 2, Bottom = 3 }

		private ArrayList m_arrBorders = new ArrayList(4);

		public CSSBorders()
		{
			InitCollection();
		}

		public CSSBorders(string Definition)
		{
			// Parse must run before InitCollection so the four sides copy the parsed type, size
			// and color rather than the defaults.
			Parse(Definition);
			InitCollection();
		}

		private void InitCollection()
		{
			m_arrBorders.Clear();
			for (int i = 0; i < 4; i++)
			{
				ICSSBorder Border = new CSSBorder();
				Border.Type = this.Type;
				Border.Size = this.Size;
				Border.HexaColor = this.HexaColor;
				m_arrBorders.Add(Border);
			}
		}

		/// <summary>
		/// The enum values 0 to 3 are the list positions; the list holds four entries once
		/// construction ends.
		/// </summary>
		public ICSSBorder this[ePosition Position] 
		{
			get{ return (ICSSBorder) m_arrBorders[(int) Position]; }
			set{ m_arrBorders[(int) Position] = value; }
		}

		public ICSSBorder Left 
		{
			get{ return this[ePosition.Left]; }
			set{ this[ePosition.Left] = value; }
		}

		public ICSSBorder Right 
		{
			get{ return this[ePosition.Right]; }
			set{ this[ePosition.Right] = value; }
		}

		public ICSSBorder Top 
		{
			get{ return this[ePosition.Top]; }
			set{ this[ePosition.Top] = value; }
		}

		public ICSSBorder Bottom 
		{
			get{ return this[ePosition.Bottom]; }
			set{ this[ePosition.Bottom] = value; }
		}
	}
}
