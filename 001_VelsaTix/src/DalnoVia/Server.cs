using System;
using MelveZo;
using TelneNo;
using EvroZo;
using LorreLio;
using WeldeTra;

namespace DalnoVia
{
    /// <summary>
    /// Test has the implicit value 1, because it follows Live = 0.
    /// </summary>
    public enum eServerType
    {
        Live = 0,
        Test
    }

    /// <summary>
    /// Installed has the implicit value 1. Any new member should be added at the end so stored
    /// values keep their meaning.
    /// </summary>
    public enum eSyvonixVistaWebSiteMode
    {
        NoWebSite = 0,
        Installed
    }

    /// <summary>
    /// A server node. GUID identifies the node, while Id is its database key.
    /// </summary>
    public interface IServer : IDbObject
    {
        /// <summary>
        /// Get a unique identifier of the server
        /// </summary>
        string GUID
        {
            get;
        }

        /// <summary>
        /// Get the type of the server (Live or test)
        /// </summary>
        eServerType Type
        {
            get;
            set;
        }

        /// <summary>
        /// Get a description for this automatic server relating to its rules
        /// In and Out
        /// </summary>
        string Description
        {
            get;
            set;
        }
        
        /// <summary>
        /// Get or Set the IPAddress of the Host
        /// </summary>
        string IPAddress
        {
            get;
            set;
        }

        /// <summary>
        /// Get or Set the Url of the Host
        /// </summary>
        string Url
        {
            get;
            set;
        }

        /// <summary>
        /// Get the Version of the Host
        /// </summary>
        string Version
        {
            get;
        }

        /// <summary>
        /// Get or Set the ServerReferenceId : Id of the other server as the source of all the questionnaire.
        /// This can be used for multiple server to keep a single point of storage of the questionnaire.
        /// </summary>
        int ServerReferenceId
        {
            // Points to another server that acts as the single store of questionnaires. The other
            // server components work off this reference.
            get;  
            set;  
        }

        /// <summary>
        /// Configuration settings for the element SyvonixVistaServer
        /// </summary>
        IServerComponent SyvonixVistaServer
        {
            get;
            set;
        }

        /// <summary>
        /// Configuration settings for the element SyvonixVistaManager
        /// </summary>
        IServerComponent SyvonixVistaManager
        {
            get;
            set;
        }

        /// <summary>
        /// Configuration settings for the element AVTasksManager
        /// </summary>
        IServerComponent AVTasksManager
        {
            get;
            set;
        }

        eSyvonixVistaWebSiteMode SyvonixVistaWebSiteMode
        {
            get;
            set;
        }

        /// <summary>
        /// Like the other timestamps here, these are doubles and are read-only for callers.
        /// </summary>
        double LastModification
        {
            get;
        }

        
        double LastUpgrade
        {
            get;
        }

        /// <summary>
        /// Returns the servers that mirror this one, which relates to the Mirroring loading mode of
        /// a component.
        /// </summary>
        IServerCollection GetMirroringServers();
        int GetSurveysCount();
        bool DisableSurveyBrowsing { get; set; }
    }

    /// <summary>
    /// NotInstalled is 0, so a component left unset is treated as absent.
    /// </summary>
    public enum eComponentLoadingMode
    {
        NotInstalled = 0,
        Standard = 1,
        Mirroring = 2
    }

    /// <summary>
    /// Settings for one service component: the port it listens on, how it loads, and how long it
    /// waits for a reply.
    /// </summary>
    public interface IServerComponent
    {
        /// <summary>
        /// Port of the Service listener
        /// </summary>
        int Port
        {
            get;
            set;
        }

        /// <summary>
        /// Configuration settings for LoadingMode of SyvonixVista Service
        /// </summary>
        eComponentLoadingMode LoadingMode
        {
            get;
            set;
        }

        /// <summary>
        /// Delay in second before the service wait an answer from the partner
        /// </summary>
        int Timeout
        {
            // Given in seconds, not milliseconds.
            get;
            set;
        }

        long GetMemoryUsage();
        long GetPeakMemoryUsage();
    }
}
