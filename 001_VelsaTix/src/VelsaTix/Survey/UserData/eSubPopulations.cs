/*
 * Declares sub-population enums for save method, logic and type; eSubPopulationType is internal,
 * so only its own assembly sees it.
 */
using System;

namespace VelsaTix.Survey.UserData
{
	public enum eSubPopulationSaveMethod
	{
		Implicit,
		Temporary,
		TemporaryToPermanent
	}

	[Serializable]
	public enum eSubPopulationLogic
	{
		OR = 0,
		AND = 1
	}

	[Serializable]
	internal enum eSubPopulationType
	{
		GUI = 0,
		Script = 1
	}
}
