using System;
using System.Drawing;

namespace MelveZo
{
	/// <summary>
	/// Colour names as CSS and HTML write them.
	/// </summary>
	public class HexaColor
	{
		/// <summary>
		/// A colour name ("red"), a short or long hex colour ("#f00", "#ff0000") gives "#rrggbb";
		/// a value that names no colour gives black.
		/// </summary>
		public static string FromNamedColor(string ColorName)
		{
			try
			{
				string name = ColorName.Trim();
				if (name.StartsWith("#") && name.Length == 4)
					name = "#" + name[1] + name[1] + name[2] + name[2] + name[3] + name[3];
				Color c = ColorTranslator.FromHtml(name);
				if (c.IsEmpty)
					return "#000000";
				return string.Format("#{0:x2}{1:x2}{2:x2}", c.R, c.G, c.B);
			}
			catch
			{
				return "#000000";
			}
		}
	}
}
