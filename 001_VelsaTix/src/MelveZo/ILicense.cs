/*
 * A license reports its company, dates, duration, remaining days and usage limits, yields an
 * eLicenceState, generates a key, refreshes and saves, and exposes further values keyed by
 * eLicenceInfo.
 */
using System;

namespace MelveZo
{
	#region Enumerations
	public enum eLicenceState
	{
		OK = 0,
		Expired = 1,
		Exceed = 2,
		/// <summary>
		/// Unknown has no explicit value, so it takes 3, the number after Exceed.
		/// </summary>
		Unknown
	}

	public enum eLicenceInfo
	{
		DUNDAS = 1,
		ID = 2,
	}
	#endregion

	public interface ILicense : IExceptionnable
	{
		string CompanyName { get; }
		DateTime DateCreation { get;}
		DateTime DateExpiration { get; }
		int Duration { get; }
		string GenerateLicenceKey();
		eLicenceState GetState();
		int MaxSimultaneousUsers{ get;}
		int MaxServers{get;}
		int MaxLiveServers{get;}
		int MaxSurveys{ get;}
		int MaxUsers{get;}
		void Refresh();
		int RemainDays{ get;}
		bool Save();
		object this[eLicenceInfo Info]{ get;}
	}
}
