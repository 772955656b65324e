/*
 * Licence contract: company name, creation and expiry dates, capacity limits, remaining days and a
 * state, with Refresh, Save and key generation, plus an indexer keyed by eLicenceInfo.
 */
using System;
using VelsaTix.Core;

namespace VelsaTix.Core
{
    public enum eLicenceState
    {
        Ok,
        Expired,
        Exceed,
        Unknown
    } ;

    public enum eLicenceInfo
    {
        Dundas = 1,
        Id = 2
    };

    public interface ILicense : IExceptionnable
    {
        string CompanyName { get; }
        DateTime DateCreation { get; }
        DateTime DateExpiration { get; }
        
        int Duration { get; }

        string GenerateLicenceKey();

        eLicenceState GetState();
        
        int MaxSimultaneousUsers { get; }
        
        int MaxServers { get; }
        
        int MaxLiveServers { get; }
        
        int MaxSurveys { get; }
        
        int MaxUsers { get; }

        void Refresh();

        int RemainDays { get; }

        bool Save();

        /// <summary>
        /// Returns object, so callers must cast to the type each key holds.
        /// </summary>
        object this[eLicenceInfo info] { get; }
    }
}
