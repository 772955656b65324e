/*
 * Declares server components and servers. A component has a port, a loading mode, a timeout and
 * memory readings. A server is a stored object with a GUID, a type, an address, a URL, a version,
 * a reference server id, three component slots, a website mode, and modification and upgrade times
 * held as doubles. It also lists its mirroring servers, counts its surveys and can switch survey
 * browsing off.
 */
using System;
using MelveZo;
using VelsaTix.TelneNo;
using EvroZo;

namespace VelsaTix.DalnoVia
{
    public interface IServerComponent
    {
        int Port{get;set;}
        eComponentLoadingMode LoadingMode{get;set;}
        int Timeout{get;set;}
        long GetMemoryUsage();
        long GetPeakMemoryUsage();
    }

    /// <summary>
    /// NotInstalled and NoWebSite come first, so each is value 0 and is what a default-initialized
    /// field reads as.
    /// </summary>
    public enum eComponentLoadingMode{NotInstalled, Standard, Mirroring}
    public enum eSyvonixVistaWebSiteMode { NoWebSite, Installed }

    public interface IServer: IDbObject
    {
        string GUID { get; }
        eServerType Type { get; set; }
        string Description { get; set; }
        string IPAddress { get; set; }
        string Url { get; set; }
        string Version { get; }
        int ServerReferenceId { get; set; }
        IServerComponent SyvonixVistaServer { get; set; }
        IServerComponent SyvonixVistaManager { get; set; }
        IServerComponent AVTasksManager { get; set; }
        eSyvonixVistaWebSiteMode SyvonixVistaWebSiteMode { get; set; }
        double LastModification { get; }
        double LastUpgrade { get; }
        /// <summary>
        /// Gets the "mirroring" servers.
        /// </summary>
        IServerCollection GetMirroringServers();
        int GetSurveysCount();
        bool DisableSurveyBrowsing { get; set; }
    }
}
