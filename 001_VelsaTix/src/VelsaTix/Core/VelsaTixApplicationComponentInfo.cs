/*
 * Collects descriptive data about an assembly (name, version, folder and file write time) and
 * bundles it with a context, message, details, event type and optional exception into an
 * event-args payload for logging. LogEventArgs takes its application and host application
 * descriptions from VelsaTixApi, and stamps the machine name and local time when it is
 * constructed. The message-only constructor chains to the full one, which is where every field is
 * set.
 */
using System;
using System.IO;
using System.Reflection;
using System.Web;

namespace VelsaTix.Core
{
    public class ApplicationComponentInfo
    {
        /// <summary>
        /// The folder stored in Path depends on where the code runs. Inside a web request it is the
        /// physical application root. If reading the request throws, the site's bin folder mapped
        /// from the virtual root is used instead. Outside a web request it is the directory holding
        /// the assembly file.
        /// </summary>
        public ApplicationComponentInfo(Assembly assembly)
        { 
            var an = assembly.GetName(); 
            Name = an.Name;
            Version = an.Version;
            HttpContext context = HttpContext.Current;
            if (context != null)
            {
                try
                {
                    Path = context.Request.PhysicalApplicationPath;
                }
                catch (Exception)
                {
                    Path = context.Server.MapPath("~/bin/");
                }
            }
            else
            {
                var file = new FileInfo(assembly.Location);
                Path = file.DirectoryName;
            }
            LastModified = File.GetLastWriteTime(assembly.Location);
        }

        public string Name {get;private set;}
        public Version Version {get;private set;}
        public DateTime LastModified {get;private set;}
        public string Path {get;private set;}
    }

    public class LogEventArgs : EventArgs
    {
        /// <summary>
        /// Defaults to the Error type because this overload carries an exception.
        /// </summary>
        public LogEventArgs(IContext context,Exception exception, string message="", string details = "", System.Diagnostics.EventLogEntryType type = System.Diagnostics.EventLogEntryType.Error)
        {            
            MachineName = Environment.MachineName;
            Application = VelsaTixApi.Application;
            HostApplication = VelsaTixApi.HostApplication;
            // Local time from DateTime.Now, not UTC.
            Time = DateTime.Now;
            Context = context;
            Message = message;
            Details = details;
            Type = type;
            Exception = exception;

        }
        /// <summary>
        /// Passes a null exception to the main constructor and defaults the type to Information.
        /// </summary>
        public LogEventArgs(IContext context,  string message, string details = "", System.Diagnostics.EventLogEntryType type = System.Diagnostics.EventLogEntryType.Information)
            : this(context,null,message,details,type)
        {
        }

        public IContext Context { get; private set; }
        public string MachineName { get; private set; }
        public ApplicationComponentInfo Application { get; private set; }
        public ApplicationComponentInfo HostApplication { get; private set; }
        public string Message { get; private set; }
        public string Details { get; private set; }
        public System.Diagnostics.EventLogEntryType Type { get; private set; }
        public DateTime Time { get; private set; }
        public Exception Exception { get; private set; }
    }
}
