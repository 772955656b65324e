/*
 * Base class for items that gives each new instance default formatting and default properties
 * built from the given context; both can be replaced later through their setters.
 */
using System;
using VelsaTix.Analysis.XTab;
using VelsaTix.Core;
using VelsaTix.Layout;
using VelsaTix.Survey.UserData;
using DorreVan;

namespace VelsaTix.Survey
{
  [Serializable]
  public abstract class Item : IItem
  {
    protected Item(IContext context)
    {
      Formatting = ItemFormattingFactory.GetDefault();
      Properties = ItemPropertiesFactory.GetDefault(context);
    }

    public IItemProperties Properties { get; set; }
    public IItemFormatting Formatting { get; set; }
  }
}
