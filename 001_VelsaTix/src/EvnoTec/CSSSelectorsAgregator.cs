/*
 * Combines several selectors into one: names join with spaces, later property values override
 * earlier ones, and the font and borders are re-derived after each merge.
 */
using System;

namespace EvnoTec
{
	[Serializable()]
	public class CSSSelectorsAgregator : CSSSelector, ICSSSelectorAgregator
	{
		public CSSSelectorsAgregator(){}

		public void Merge(ICSSSelector Selector)
		{
			if (Name != string.Empty)
				Name += " ";
			Name += Selector.Name;

			for (int i = 0; i < Selector.Count; i++)
			{
				string PropName = Selector.GetPropertyName(i);
				if (Properties.ContainsKey(PropName))
					Properties[PropName] = Selector[i];
				else
					Properties.Add(PropName, Selector[i]);
			}

			InitProperties();
		}

	}
}
