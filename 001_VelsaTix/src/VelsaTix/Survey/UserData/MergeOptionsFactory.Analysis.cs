/*
 * Lets the merge option objects of MergeOptionsFactory also serve as the Analysis.XTab interfaces
 * (alias AnalysisXTab). Each explicitly implemented member reads or writes the class's own member,
 * mostly of the same name, casting between the factory's option types and the AnalysisXTab ones. A
 * setter handed some other implementation of an AnalysisXTab interface throws
 * InvalidCastException. Each AnalysisXTab Clone runs the class's own Clone and casts the copy.
 * Only the advanced sort keeps state of its own here: its WeldeTra item properties.
 */
#region

using AnalysisXTab = Analysis.XTab;

#endregion

namespace VelsaTix.Survey.UserData
{
	/// <summary>
	/// The merge options of the top-level Analysis.XTab code are these same objects, seen through the
	/// Analysis.XTab interfaces: members of another type are mapped here onto the ones above.
	/// </summary>
	public static partial class MergeOptionsFactory
	{
		private partial class MergeOptionsChart : AnalysisXTab.IMergeOptionsChart
		{
			/// <summary>
			/// Explicit, so it does not clash with the class's own Clone; it is reached only
			/// through the AnalysisXTab interface, and the copy must implement that interface for
			/// the cast to succeed.
			/// </summary>
			AnalysisXTab.IMergeOptionsChart global::MelveZo.ICloneable<AnalysisXTab.IMergeOptionsChart>.Clone()
			{
				return (AnalysisXTab.IMergeOptionsChart)Clone();
			}
		}

		private partial class MergeOptionsAdvancedSorts : AnalysisXTab.IMergeOptionsAdvancedSorts
		{
			/// <summary>
			/// Row, Column and Edge are the three slots of IRowColEdge. The getter casts the stored
			/// sort to its AnalysisXTab type, and a null stays null; the setter casts back to the
			/// factory's sort type before storing.
			/// </summary>
			AnalysisXTab.IMergeOptionsAdvancedSort AnalysisXTab.IRowColEdge<AnalysisXTab.IMergeOptionsAdvancedSort>.Row
			{
				get { return (AnalysisXTab.IMergeOptionsAdvancedSort)Row; }
				set { Row = (IMergeOptionsAdvancedSort)value; }
			}

			/// <summary>
			/// Column follows Row: a setter given an object that is only an AnalysisXTab sort, not
			/// the factory's, fails the cast.
			/// </summary>
			AnalysisXTab.IMergeOptionsAdvancedSort AnalysisXTab.IRowColEdge<AnalysisXTab.IMergeOptionsAdvancedSort>.Column
			{
				get { return (AnalysisXTab.IMergeOptionsAdvancedSort)Column; }
				set { Column = (IMergeOptionsAdvancedSort)value; }
			}

			/// <summary>
			/// Edge is the third slot; the three slots store into separate own properties, so
			/// setting one leaves the other two as they were.
			/// </summary>
			AnalysisXTab.IMergeOptionsAdvancedSort AnalysisXTab.IRowColEdge<AnalysisXTab.IMergeOptionsAdvancedSort>.Edge
			{
				get { return (AnalysisXTab.IMergeOptionsAdvancedSort)Edge; }
				set { Edge = (IMergeOptionsAdvancedSort)value; }
			}

			AnalysisXTab.IMergeOptionsAdvancedSorts global::MelveZo.ICloneable<AnalysisXTab.IMergeOptionsAdvancedSorts>.Clone()
			{
				return (AnalysisXTab.IMergeOptionsAdvancedSorts)Clone();
			}
		}

		private partial class MergeOptionsAdvancedSort : AnalysisXTab.IMergeOptionsAdvancedSort
		{
			/// <summary>
			/// The top-level code keeps its own item properties (WeldeTra) on the sort, the default ones
			/// until it sets them.
			/// </summary>
			private global::WeldeTra.IItemProperties _analysisProperties;

			global::WeldeTra.IItemProperties AnalysisXTab.IMergeOptionsAdvancedSort.Properties
			{
				// Made from the WeldeTra defaults on first read and then kept, so later reads
				// return the same object and changes to it last; setting null makes the next read
				// create fresh defaults.
				get { return _analysisProperties ?? (_analysisProperties = global::WeldeTra.ItemPropertiesFactory.GetDefault()); }
				set { _analysisProperties = value; }
			}

			AnalysisXTab.IMergeOptionsAdvancedSort global::MelveZo.ICloneable<AnalysisXTab.IMergeOptionsAdvancedSort>.Clone()
			{
				// The cast expects the class's own Clone to return this same class.
				MergeOptionsAdvancedSort clone = (MergeOptionsAdvancedSort)Clone();
				// Replaces whatever the copy holds with the result of the properties' own Clone,
				// or null if they were never read or set. Editing them on the clone therefore
				// leaves the original as it was.
				clone._analysisProperties = _analysisProperties != null ? _analysisProperties.Clone() : null;
				return clone;
			}
		}

		private partial class MergeOptionsBreaks : AnalysisXTab.IMergeOptionsBreaks
		{
			/// <summary>
			/// The AnalysisXTab name differs from the class's own: OverwriteSubPopulation reads and
			/// writes OverrideSubPopulations.
			/// </summary>
			bool AnalysisXTab.IMergeOptionsBreaks.OverwriteSubPopulation
			{
				get { return OverrideSubPopulations; }
				set { OverrideSubPopulations = value; }
			}

			AnalysisXTab.IMergeOptionsBreaks global::MelveZo.ICloneable<AnalysisXTab.IMergeOptionsBreaks>.Clone()
			{
				return (AnalysisXTab.IMergeOptionsBreaks)Clone();
			}
		}

		private partial class MergeOptionsCaptions : AnalysisXTab.IMergeOptionsCaptions
		{
			AnalysisXTab.IMergeOptionsCaptions global::MelveZo.ICloneable<AnalysisXTab.IMergeOptionsCaptions>.Clone()
			{
				return (AnalysisXTab.IMergeOptionsCaptions)Clone();
			}
		}

		private partial class MergeOptionsExport : AnalysisXTab.IMergeOptionsExport
		{
			AnalysisXTab.eMergeOptionsExportImage AnalysisXTab.IMergeOptionsExport.ImageType
			{
				// Casts between the two enums go by number, not by name, and never throw. Each
				// image type must have the same value in both enums, and a value missing from one
				// passes through as a bare number.
				get { return (AnalysisXTab.eMergeOptionsExportImage)ImageType; }
				set { ImageType = (eMergeOptionsExportImage)value; }
			}

			AnalysisXTab.IMergeOptionsHeader AnalysisXTab.IMergeOptionsExport.SummaryHeader
			{
				// The summary header and footer both cast to IMergeOptionsHeader, the same type
				// that Headers and Footers of MergeOptionsHeaders use.
				get { return (AnalysisXTab.IMergeOptionsHeader)SummaryHeader; }
				set { SummaryHeader = (IMergeOptionsHeader)value; }
			}

			AnalysisXTab.IMergeOptionsHeader AnalysisXTab.IMergeOptionsExport.SummaryFooter
			{
				get { return (AnalysisXTab.IMergeOptionsHeader)SummaryFooter; }
				set { SummaryFooter = (IMergeOptionsHeader)value; }
			}

			AnalysisXTab.IMergeOptionsExport global::MelveZo.ICloneable<AnalysisXTab.IMergeOptionsExport>.Clone()
			{
				return (AnalysisXTab.IMergeOptionsExport)Clone();
			}
		}

		private partial class MergeOptionsHeaders : AnalysisXTab.IMergeOptionsHeaders
		{
			/// <summary>
			/// Headers and Footers each map one IMergeOptionsHeader, cast the same way as the
			/// export summary.
			/// </summary>
			AnalysisXTab.IMergeOptionsHeader AnalysisXTab.IMergeOptionsHeaders.Headers
			{
				get { return (AnalysisXTab.IMergeOptionsHeader)Headers; }
				set { Headers = (IMergeOptionsHeader)value; }
			}

			AnalysisXTab.IMergeOptionsHeader AnalysisXTab.IMergeOptionsHeaders.Footers
			{
				get { return (AnalysisXTab.IMergeOptionsHeader)Footers; }
				set { Footers = (IMergeOptionsHeader)value; }
			}

			AnalysisXTab.IMergeOptionsHeaders global::MelveZo.ICloneable<AnalysisXTab.IMergeOptionsHeaders>.Clone()
			{
				return (AnalysisXTab.IMergeOptionsHeaders)Clone();
			}
		}

		private partial class MergeOptionsHeader : AnalysisXTab.IMergeOptionsHeader
		{
			AnalysisXTab.IMergeOptionsHeader global::MelveZo.ICloneable<AnalysisXTab.IMergeOptionsHeader>.Clone()
			{
				return (AnalysisXTab.IMergeOptionsHeader)Clone();
			}
		}

		private partial class MergeOptionsNumberFormattings : AnalysisXTab.IMergeOptionsNumberFormattings
		{
			/// <summary>
			/// Count is not a number of items but a number-formatting object, mapped like
			/// Percentage and Other.
			/// </summary>
			AnalysisXTab.IMergeOptionsNumberFormatting AnalysisXTab.IMergeOptionsNumberFormattings.Count
			{
				get { return (AnalysisXTab.IMergeOptionsNumberFormatting)Count; }
				set { Count = (IMergeOptionsNumberFormatting)value; }
			}

			AnalysisXTab.IMergeOptionsNumberFormatting AnalysisXTab.IMergeOptionsNumberFormattings.Percentage
			{
				get { return (AnalysisXTab.IMergeOptionsNumberFormatting)Percentage; }
				set { Percentage = (IMergeOptionsNumberFormatting)value; }
			}

			AnalysisXTab.IMergeOptionsNumberFormatting AnalysisXTab.IMergeOptionsNumberFormattings.Other
			{
				get { return (AnalysisXTab.IMergeOptionsNumberFormatting)Other; }
				set { Other = (IMergeOptionsNumberFormatting)value; }
			}

			AnalysisXTab.IMergeOptionsNumberFormattings global::MelveZo.ICloneable<AnalysisXTab.IMergeOptionsNumberFormattings>.Clone()
			{
				return (AnalysisXTab.IMergeOptionsNumberFormattings)Clone();
			}
		}

		private partial class MergeOptionsNumberFormatting : AnalysisXTab.IMergeOptionsNumberFormatting
		{
			AnalysisXTab.IMergeOptionsNumberFormatting global::MelveZo.ICloneable<AnalysisXTab.IMergeOptionsNumberFormatting>.Clone()
			{
				return (AnalysisXTab.IMergeOptionsNumberFormatting)Clone();
			}
		}

		private partial class MergeOptionsSizes : AnalysisXTab.IMergeOptionsSizes
		{
			/// <summary>
			/// Four size groups: Margins and Title each have their own type, while DefaultCells and
			/// TitleCells share IMergeOptionsSizeCell but are stored in separate own properties.
			/// </summary>
			AnalysisXTab.IMergeOptionsSizeMargins AnalysisXTab.IMergeOptionsSizes.Margins
			{
				get { return (AnalysisXTab.IMergeOptionsSizeMargins)Margins; }
				set { Margins = (IMergeOptionsSizeMargins)value; }
			}

			AnalysisXTab.IMergeOptionsSizeTitle AnalysisXTab.IMergeOptionsSizes.Title
			{
				get { return (AnalysisXTab.IMergeOptionsSizeTitle)Title; }
				set { Title = (IMergeOptionsSizeTitle)value; }
			}

			AnalysisXTab.IMergeOptionsSizeCell AnalysisXTab.IMergeOptionsSizes.DefaultCells
			{
				get { return (AnalysisXTab.IMergeOptionsSizeCell)DefaultCells; }
				set { DefaultCells = (IMergeOptionsSizeCell)value; }
			}

			AnalysisXTab.IMergeOptionsSizeCell AnalysisXTab.IMergeOptionsSizes.TitleCells
			{
				get { return (AnalysisXTab.IMergeOptionsSizeCell)TitleCells; }
				set { TitleCells = (IMergeOptionsSizeCell)value; }
			}

			AnalysisXTab.IMergeOptionsSizes global::MelveZo.ICloneable<AnalysisXTab.IMergeOptionsSizes>.Clone()
			{
				return (AnalysisXTab.IMergeOptionsSizes)Clone();
			}
		}

		private partial class MergeOptionsSizeTitle : AnalysisXTab.IMergeOptionsSizeTitle
		{
			AnalysisXTab.IMergeOptionsSizeTitle global::MelveZo.ICloneable<AnalysisXTab.IMergeOptionsSizeTitle>.Clone()
			{
				return (AnalysisXTab.IMergeOptionsSizeTitle)Clone();
			}
		}

		private partial class MergeOptionsSizeMargins : AnalysisXTab.IMergeOptionsSizeMargins
		{
			AnalysisXTab.IMergeOptionsSizeMargins global::MelveZo.ICloneable<AnalysisXTab.IMergeOptionsSizeMargins>.Clone()
			{
				return (AnalysisXTab.IMergeOptionsSizeMargins)Clone();
			}
		}

		private partial class MergeOptionsSizeCell : AnalysisXTab.IMergeOptionsSizeCell
		{
			AnalysisXTab.IMergeOptionsSizeCell global::MelveZo.ICloneable<AnalysisXTab.IMergeOptionsSizeCell>.Clone()
			{
				return (AnalysisXTab.IMergeOptionsSizeCell)Clone();
			}
		}

		private partial class MergeOptionsSorts : AnalysisXTab.IMergeOptionsSorts
		{
			AnalysisXTab.IMergeOptionsSorts global::MelveZo.ICloneable<AnalysisXTab.IMergeOptionsSorts>.Clone()
			{
				return (AnalysisXTab.IMergeOptionsSorts)Clone();
			}
		}

		private partial class MergeOptionsSuppressions : AnalysisXTab.IMergeOptionsSuppressions
		{
			/// <summary>
			/// Suppressions follow the same Row, Column and Edge pattern as the advanced sorts,
			/// with IMergeOptionsSuppression in each slot.
			/// </summary>
			AnalysisXTab.IMergeOptionsSuppression AnalysisXTab.IRowColEdge<AnalysisXTab.IMergeOptionsSuppression>.Row
			{
				get { return (AnalysisXTab.IMergeOptionsSuppression)Row; }
				set { Row = (IMergeOptionsSuppression)value; }
			}

			AnalysisXTab.IMergeOptionsSuppression AnalysisXTab.IRowColEdge<AnalysisXTab.IMergeOptionsSuppression>.Column
			{
				get { return (AnalysisXTab.IMergeOptionsSuppression)Column; }
				set { Column = (IMergeOptionsSuppression)value; }
			}

			AnalysisXTab.IMergeOptionsSuppression AnalysisXTab.IRowColEdge<AnalysisXTab.IMergeOptionsSuppression>.Edge
			{
				get { return (AnalysisXTab.IMergeOptionsSuppression)Edge; }
				set { Edge = (IMergeOptionsSuppression)value; }
			}

			AnalysisXTab.IMergeOptionsSuppressions global::MelveZo.ICloneable<AnalysisXTab.IMergeOptionsSuppressions>.Clone()
			{
				return (AnalysisXTab.IMergeOptionsSuppressions)Clone();
			}
		}

		private partial class MergeOptionsSuppression : AnalysisXTab.IMergeOptionsSuppression
		{
			AnalysisXTab.IMergeOptionsSuppression global::MelveZo.ICloneable<AnalysisXTab.IMergeOptionsSuppression>.Clone()
			{
				return (AnalysisXTab.IMergeOptionsSuppression)Clone();
			}
		}

		private partial class MergeOptionsTotals : AnalysisXTab.IMergeOptionsTotals
		{
			/// <summary>
			/// Totals have the three IRowColEdge slots plus Question below, all four of the one
			/// total type IMergeOptionsTotal.
			/// </summary>
			AnalysisXTab.IMergeOptionsTotal AnalysisXTab.IRowColEdge<AnalysisXTab.IMergeOptionsTotal>.Row
			{
				get { return (AnalysisXTab.IMergeOptionsTotal)Row; }
				set { Row = (IMergeOptionsTotal)value; }
			}

			AnalysisXTab.IMergeOptionsTotal AnalysisXTab.IRowColEdge<AnalysisXTab.IMergeOptionsTotal>.Column
			{
				get { return (AnalysisXTab.IMergeOptionsTotal)Column; }
				set { Column = (IMergeOptionsTotal)value; }
			}

			AnalysisXTab.IMergeOptionsTotal AnalysisXTab.IRowColEdge<AnalysisXTab.IMergeOptionsTotal>.Edge
			{
				get { return (AnalysisXTab.IMergeOptionsTotal)Edge; }
				set { Edge = (IMergeOptionsTotal)value; }
			}

			/// <summary>
			/// Question sits outside IRowColEdge, so it is declared on IMergeOptionsTotals itself.
			/// </summary>
			AnalysisXTab.IMergeOptionsTotal AnalysisXTab.IMergeOptionsTotals.Question
			{
				get { return (AnalysisXTab.IMergeOptionsTotal)Question; }
				set { Question = (IMergeOptionsTotal)value; }
			}

			AnalysisXTab.IMergeOptionsTotals global::MelveZo.ICloneable<AnalysisXTab.IMergeOptionsTotals>.Clone()
			{
				// Cloning the totals gives the copy back as IMergeOptionsTotals; whether the four
				// totals inside are copied too is up to the class's own Clone.
				return (AnalysisXTab.IMergeOptionsTotals)Clone();
			}
		}

		private partial class MergeOptionsTotal : AnalysisXTab.IMergeOptionsTotal
		{
			AnalysisXTab.IMergeOptionsTotal global::MelveZo.ICloneable<AnalysisXTab.IMergeOptionsTotal>.Clone()
			{
				return (AnalysisXTab.IMergeOptionsTotal)Clone();
			}
		}

		private partial class MergeOptions : AnalysisXTab.IMergeOptions
		{
			/// <summary>
			/// The root options map each group to the own property of the same name. A reference
			/// cast makes no copy, so changes made through the AnalysisXTab view reach the same
			/// child object the own property gives.
			/// </summary>
			AnalysisXTab.IMergeOptionsTotals AnalysisXTab.IMergeOptions.Totals
			{
				get { return (AnalysisXTab.IMergeOptionsTotals)Totals; }
				set { Totals = (IMergeOptionsTotals)value; }
			}

			AnalysisXTab.IMergeOptionsCaptions AnalysisXTab.IMergeOptions.Captions
			{
				get { return (AnalysisXTab.IMergeOptionsCaptions)Captions; }
				set { Captions = (IMergeOptionsCaptions)value; }
			}

			/// <summary>
			/// Sortings holds the plain sorts; the advanced sorts are the separate AdvancedSorts
			/// group below.
			/// </summary>
			AnalysisXTab.IMergeOptionsSorts AnalysisXTab.IMergeOptions.Sortings
			{
				get { return (AnalysisXTab.IMergeOptionsSorts)Sortings; }
				set { Sortings = (IMergeOptionsSorts)value; }
			}

			AnalysisXTab.IMergeOptionsSuppressions AnalysisXTab.IMergeOptions.Suppressions
			{
				get { return (AnalysisXTab.IMergeOptionsSuppressions)Suppressions; }
				set { Suppressions = (IMergeOptionsSuppressions)value; }
			}

			AnalysisXTab.IMergeOptionsBreaks AnalysisXTab.IMergeOptions.Breaks
			{
				get { return (AnalysisXTab.IMergeOptionsBreaks)Breaks; }
				set { Breaks = (IMergeOptionsBreaks)value; }
			}

			AnalysisXTab.IMergeOptionsNumberFormattings AnalysisXTab.IMergeOptions.NumberFormattings
			{
				get { return (AnalysisXTab.IMergeOptionsNumberFormattings)NumberFormattings; }
				set { NumberFormattings = (IMergeOptionsNumberFormattings)value; }
			}

			AnalysisXTab.IMergeOptionsSizes AnalysisXTab.IMergeOptions.Sizes
			{
				get { return (AnalysisXTab.IMergeOptionsSizes)Sizes; }
				set { Sizes = (IMergeOptionsSizes)value; }
			}

			AnalysisXTab.IMergeOptionsHeaders AnalysisXTab.IMergeOptions.Headers
			{
				get { return (AnalysisXTab.IMergeOptionsHeaders)Headers; }
				set { Headers = (IMergeOptionsHeaders)value; }
			}

			AnalysisXTab.IMergeOptionsExport AnalysisXTab.IMergeOptions.Export
			{
				get { return (AnalysisXTab.IMergeOptionsExport)Export; }
				set { Export = (IMergeOptionsExport)value; }
			}

			AnalysisXTab.IMergeOptionsChart AnalysisXTab.IMergeOptions.Chart
			{
				get { return (AnalysisXTab.IMergeOptionsChart)Chart; }
				set { Chart = (IMergeOptionsChart)value; }
			}

			/// <summary>
			/// AdvancedSorts is the last group; the sort objects under it are the ones that keep
			/// the WeldeTra properties above.
			/// </summary>
			AnalysisXTab.IMergeOptionsAdvancedSorts AnalysisXTab.IMergeOptions.AdvancedSorts
			{
				get { return (AnalysisXTab.IMergeOptionsAdvancedSorts)AdvancedSorts; }
				set { AdvancedSorts = (IMergeOptionsAdvancedSorts)value; }
			}

			AnalysisXTab.IMergeOptions global::MelveZo.ICloneable<AnalysisXTab.IMergeOptions>.Clone()
			{
				return (AnalysisXTab.IMergeOptions)Clone();
			}
		}
	}
}
