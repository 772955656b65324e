/*
 * Combines several selectors into one. Merge appends each selector's name after a space, copies
 * its properties by position over any with the same name, then reruns InitProperties.
 */
using System;

namespace VelsaTix.Layout
{
	[Serializable()]
	public class CSSSelectorsAgregator : CSSSelector, ICSSSelectorAgregator
	{
		public void Merge(ICSSSelector selector)
		{
			if(this.Name != string.Empty)Name+=" ";
			Name+=selector.Name;
			for(int i=0;i<selector.Count;i++)
			{
				string strName = selector.GetPropertyName(i);
				if(this.Properties.ContainsKey(strName))
				{
					this.Properties[strName] = selector[i];
				}
				else
				{
					this.Properties.Add(strName,selector[i]);
				}
			}
			InitProperties();
		}
	}
}
