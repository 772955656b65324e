/*
 * Declares enums for image export, portfolio item kinds, raw-data display, ranking orientation and
 * portfolio link entity visibility and selection.
 */
using System;

namespace VelsaTix.Survey.UserData
{
	[Serializable]
	public enum eMergeOptionsExportImage
	{
		Dynamic = 0,
		Static = 1
	}

	/// <summary>
	/// Values are implicit, 0 to 3 in declaration order, so inserting or reordering members changes
	/// the numbers.
	/// </summary>
	public enum ePortfolioItemType
	{
		SectionPage,
		CrossTab,
		Toc,
		RawData
	}

	public enum eRawDataDisplayValue
	{
		Caption = 0,
		Value = 1
	}

	public enum eRankingOrientation
	{
		Vertical = 0,
		Horizontal = 1
	}

	public enum ePortfolioLinkEntityVisibility
	{
		None = 0,
		AllOrQuestions = 1,
		SpecifiedOrProfiles = 2
	}

	public enum ePortfolioLinkEntitySelectionMode
	{
		Single = 0,
		Multiple = 1,
	}
}
