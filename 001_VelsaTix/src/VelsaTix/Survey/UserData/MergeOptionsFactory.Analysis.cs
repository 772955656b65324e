using A = global::Analysis.XTab;

namespace VelsaTix.Survey.UserData
{
	/// <summary>
	/// The merge options of the top-level Analysis.XTab code are these same objects, seen through the
	/// Analysis.XTab interfaces: members of another type are mapped here onto the ones above.
	/// </summary>
	public static partial class MergeOptionsFactory
	{
		private partial class MergeOptionsChart : A.IMergeOptionsChart
		{
			A.IMergeOptionsChart global::MelveZo.ICloneable<A.IMergeOptionsChart>.Clone() { return (A.IMergeOptionsChart)Clone(); }
		}

		private partial class MergeOptionsAdvancedSorts : A.IMergeOptionsAdvancedSorts
		{
			A.IMergeOptionsAdvancedSort A.IRowColEdge<A.IMergeOptionsAdvancedSort>.Row { get { return (A.IMergeOptionsAdvancedSort)Row; } set { Row = (IMergeOptionsAdvancedSort)value; } }
			A.IMergeOptionsAdvancedSort A.IRowColEdge<A.IMergeOptionsAdvancedSort>.Column { get { return (A.IMergeOptionsAdvancedSort)Column; } set { Column = (IMergeOptionsAdvancedSort)value; } }
			A.IMergeOptionsAdvancedSort A.IRowColEdge<A.IMergeOptionsAdvancedSort>.Edge { get { return (A.IMergeOptionsAdvancedSort)Edge; } set { Edge = (IMergeOptionsAdvancedSort)value; } }
			A.IMergeOptionsAdvancedSorts global::MelveZo.ICloneable<A.IMergeOptionsAdvancedSorts>.Clone() { return (A.IMergeOptionsAdvancedSorts)Clone(); }
		}

		private partial class MergeOptionsAdvancedSort : A.IMergeOptionsAdvancedSort
		{
			/// <summary>The top-level code keeps its own item properties (WeldeTra) on the sort, the default ones until it sets them.</summary>
			private global::WeldeTra.IItemProperties _analysisProperties;

			global::WeldeTra.IItemProperties A.IMergeOptionsAdvancedSort.Properties
			{
				get { return _analysisProperties ?? (_analysisProperties = global::WeldeTra.ItemPropertiesFactory.GetDefault()); }
				set { _analysisProperties = value; }
			}
			A.IMergeOptionsAdvancedSort global::MelveZo.ICloneable<A.IMergeOptionsAdvancedSort>.Clone()
			{
				MergeOptionsAdvancedSort clone = (MergeOptionsAdvancedSort)Clone();
				clone._analysisProperties = _analysisProperties != null ? _analysisProperties.Clone() : null;
				return clone;
			}
		}

		private partial class MergeOptionsBreaks : A.IMergeOptionsBreaks
		{
			bool A.IMergeOptionsBreaks.OverwriteSubPopulation { get { return OverrideSubPopulations; } set { OverrideSubPopulations = value; } }
			A.IMergeOptionsBreaks global::MelveZo.ICloneable<A.IMergeOptionsBreaks>.Clone() { return (A.IMergeOptionsBreaks)Clone(); }
		}

		private partial class MergeOptionsCaptions : A.IMergeOptionsCaptions
		{
			A.IMergeOptionsCaptions global::MelveZo.ICloneable<A.IMergeOptionsCaptions>.Clone() { return (A.IMergeOptionsCaptions)Clone(); }
		}

		private partial class MergeOptionsExport : A.IMergeOptionsExport
		{
			A.eMergeOptionsExportImage A.IMergeOptionsExport.ImageType { get { return (A.eMergeOptionsExportImage)ImageType; } set { ImageType = (eMergeOptionsExportImage)value; } }
			A.IMergeOptionsHeader A.IMergeOptionsExport.SummaryHeader { get { return (A.IMergeOptionsHeader)SummaryHeader; } set { SummaryHeader = (IMergeOptionsHeader)value; } }
			A.IMergeOptionsHeader A.IMergeOptionsExport.SummaryFooter { get { return (A.IMergeOptionsHeader)SummaryFooter; } set { SummaryFooter = (IMergeOptionsHeader)value; } }
			A.IMergeOptionsExport global::MelveZo.ICloneable<A.IMergeOptionsExport>.Clone() { return (A.IMergeOptionsExport)Clone(); }
		}

		private partial class MergeOptionsHeaders : A.IMergeOptionsHeaders
		{
			A.IMergeOptionsHeader A.IMergeOptionsHeaders.Headers { get { return (A.IMergeOptionsHeader)Headers; } set { Headers = (IMergeOptionsHeader)value; } }
			A.IMergeOptionsHeader A.IMergeOptionsHeaders.Footers { get { return (A.IMergeOptionsHeader)Footers; } set { Footers = (IMergeOptionsHeader)value; } }
			A.IMergeOptionsHeaders global::MelveZo.ICloneable<A.IMergeOptionsHeaders>.Clone() { return (A.IMergeOptionsHeaders)Clone(); }
		}

		private partial class MergeOptionsHeader : A.IMergeOptionsHeader
		{
			A.IMergeOptionsHeader global::MelveZo.ICloneable<A.IMergeOptionsHeader>.Clone() { return (A.IMergeOptionsHeader)Clone(); }
		}

		private partial class MergeOptionsNumberFormattings : A.IMergeOptionsNumberFormattings
		{
			A.IMergeOptionsNumberFormatting A.IMergeOptionsNumberFormattings.Count { get { return (A.IMergeOptionsNumberFormatting)Count; } set { Count = (IMergeOptionsNumberFormatting)value; } }
			A.IMergeOptionsNumberFormatting A.IMergeOptionsNumberFormattings.Percentage { get { return (A.IMergeOptionsNumberFormatting)Percentage; } set { Percentage = (IMergeOptionsNumberFormatting)value; } }
			A.IMergeOptionsNumberFormatting A.IMergeOptionsNumberFormattings.Other { get { return (A.IMergeOptionsNumberFormatting)Other; } set { Other = (IMergeOptionsNumberFormatting)value; } }
			A.IMergeOptionsNumberFormattings global::MelveZo.ICloneable<A.IMergeOptionsNumberFormattings>.Clone() { return (A.IMergeOptionsNumberFormattings)Clone(); }
		}

		private partial class MergeOptionsNumberFormatting : A.IMergeOptionsNumberFormatting
		{
			A.IMergeOptionsNumberFormatting global::MelveZo.ICloneable<A.IMergeOptionsNumberFormatting>.Clone() { return (A.IMergeOptionsNumberFormatting)Clone(); }
		}

		private partial class MergeOptionsSizes : A.IMergeOptionsSizes
		{
			A.IMergeOptionsSizeMargins A.IMergeOptionsSizes.Margins { get { return (A.IMergeOptionsSizeMargins)Margins; } set { Margins = (IMergeOptionsSizeMargins)value; } }
			A.IMergeOptionsSizeTitle A.IMergeOptionsSizes.Title { get { return (A.IMergeOptionsSizeTitle)Title; } set { Title = (IMergeOptionsSizeTitle)value; } }
			A.IMergeOptionsSizeCell A.IMergeOptionsSizes.DefaultCells { get { return (A.IMergeOptionsSizeCell)DefaultCells; } set { DefaultCells = (IMergeOptionsSizeCell)value; } }
			A.IMergeOptionsSizeCell A.IMergeOptionsSizes.TitleCells { get { return (A.IMergeOptionsSizeCell)TitleCells; } set { TitleCells = (IMergeOptionsSizeCell)value; } }
			A.IMergeOptionsSizes global::MelveZo.ICloneable<A.IMergeOptionsSizes>.Clone() { return (A.IMergeOptionsSizes)Clone(); }
		}

		private partial class MergeOptionsSizeTitle : A.IMergeOptionsSizeTitle
		{
			A.IMergeOptionsSizeTitle global::MelveZo.ICloneable<A.IMergeOptionsSizeTitle>.Clone() { return (A.IMergeOptionsSizeTitle)Clone(); }
		}

		private partial class MergeOptionsSizeMargins : A.IMergeOptionsSizeMargins
		{
			A.IMergeOptionsSizeMargins global::MelveZo.ICloneable<A.IMergeOptionsSizeMargins>.Clone() { return (A.IMergeOptionsSizeMargins)Clone(); }
		}

		private partial class MergeOptionsSizeCell : A.IMergeOptionsSizeCell
		{
			A.IMergeOptionsSizeCell global::MelveZo.ICloneable<A.IMergeOptionsSizeCell>.Clone() { return (A.IMergeOptionsSizeCell)Clone(); }
		}

		private partial class MergeOptionsSorts : A.IMergeOptionsSorts
		{
			A.IMergeOptionsSorts global::MelveZo.ICloneable<A.IMergeOptionsSorts>.Clone() { return (A.IMergeOptionsSorts)Clone(); }
		}

		private partial class MergeOptionsSuppressions : A.IMergeOptionsSuppressions
		{
			A.IMergeOptionsSuppression A.IRowColEdge<A.IMergeOptionsSuppression>.Row { get { return (A.IMergeOptionsSuppression)Row; } set { Row = (IMergeOptionsSuppression)value; } }
			A.IMergeOptionsSuppression A.IRowColEdge<A.IMergeOptionsSuppression>.Column { get { return (A.IMergeOptionsSuppression)Column; } set { Column = (IMergeOptionsSuppression)value; } }
			A.IMergeOptionsSuppression A.IRowColEdge<A.IMergeOptionsSuppression>.Edge { get { return (A.IMergeOptionsSuppression)Edge; } set { Edge = (IMergeOptionsSuppression)value; } }
			A.IMergeOptionsSuppressions global::MelveZo.ICloneable<A.IMergeOptionsSuppressions>.Clone() { return (A.IMergeOptionsSuppressions)Clone(); }
		}

		private partial class MergeOptionsSuppression : A.IMergeOptionsSuppression
		{
			A.IMergeOptionsSuppression global::MelveZo.ICloneable<A.IMergeOptionsSuppression>.Clone() { return (A.IMergeOptionsSuppression)Clone(); }
		}

		private partial class MergeOptionsTotals : A.IMergeOptionsTotals
		{
			A.IMergeOptionsTotal A.IRowColEdge<A.IMergeOptionsTotal>.Row { get { return (A.IMergeOptionsTotal)Row; } set { Row = (IMergeOptionsTotal)value; } }
			A.IMergeOptionsTotal A.IRowColEdge<A.IMergeOptionsTotal>.Column { get { return (A.IMergeOptionsTotal)Column; } set { Column = (IMergeOptionsTotal)value; } }
			A.IMergeOptionsTotal A.IRowColEdge<A.IMergeOptionsTotal>.Edge { get { return (A.IMergeOptionsTotal)Edge; } set { Edge = (IMergeOptionsTotal)value; } }
			A.IMergeOptionsTotal A.IMergeOptionsTotals.Question { get { return (A.IMergeOptionsTotal)Question; } set { Question = (IMergeOptionsTotal)value; } }
			A.IMergeOptionsTotals global::MelveZo.ICloneable<A.IMergeOptionsTotals>.Clone() { return (A.IMergeOptionsTotals)Clone(); }
		}

		private partial class MergeOptionsTotal : A.IMergeOptionsTotal
		{
			A.IMergeOptionsTotal global::MelveZo.ICloneable<A.IMergeOptionsTotal>.Clone() { return (A.IMergeOptionsTotal)Clone(); }
		}

		private partial class MergeOptions : A.IMergeOptions
		{
			A.IMergeOptionsTotals A.IMergeOptions.Totals { get { return (A.IMergeOptionsTotals)Totals; } set { Totals = (IMergeOptionsTotals)value; } }
			A.IMergeOptionsCaptions A.IMergeOptions.Captions { get { return (A.IMergeOptionsCaptions)Captions; } set { Captions = (IMergeOptionsCaptions)value; } }
			A.IMergeOptionsSorts A.IMergeOptions.Sortings { get { return (A.IMergeOptionsSorts)Sortings; } set { Sortings = (IMergeOptionsSorts)value; } }
			A.IMergeOptionsSuppressions A.IMergeOptions.Suppressions { get { return (A.IMergeOptionsSuppressions)Suppressions; } set { Suppressions = (IMergeOptionsSuppressions)value; } }
			A.IMergeOptionsBreaks A.IMergeOptions.Breaks { get { return (A.IMergeOptionsBreaks)Breaks; } set { Breaks = (IMergeOptionsBreaks)value; } }
			A.IMergeOptionsNumberFormattings A.IMergeOptions.NumberFormattings { get { return (A.IMergeOptionsNumberFormattings)NumberFormattings; } set { NumberFormattings = (IMergeOptionsNumberFormattings)value; } }
			A.IMergeOptionsSizes A.IMergeOptions.Sizes { get { return (A.IMergeOptionsSizes)Sizes; } set { Sizes = (IMergeOptionsSizes)value; } }
			A.IMergeOptionsHeaders A.IMergeOptions.Headers { get { return (A.IMergeOptionsHeaders)Headers; } set { Headers = (IMergeOptionsHeaders)value; } }
			A.IMergeOptionsExport A.IMergeOptions.Export { get { return (A.IMergeOptionsExport)Export; } set { Export = (IMergeOptionsExport)value; } }
			A.IMergeOptionsChart A.IMergeOptions.Chart { get { return (A.IMergeOptionsChart)Chart; } set { Chart = (IMergeOptionsChart)value; } }
			A.IMergeOptionsAdvancedSorts A.IMergeOptions.AdvancedSorts { get { return (A.IMergeOptionsAdvancedSorts)AdvancedSorts; } set { AdvancedSorts = (IMergeOptionsAdvancedSorts)value; } }
			A.IMergeOptions global::MelveZo.ICloneable<A.IMergeOptions>.Clone() { return (A.IMergeOptions)Clone(); }
		}
	}
}
