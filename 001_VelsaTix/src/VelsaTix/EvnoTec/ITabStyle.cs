using System;
using System.IO;

using MelveZo;
using VelsaTix.TelneNo;
using VelsaTix.SyneTro;
using VelsaTix.WeldeTra;

namespace VelsaTix.EvnoTec
{
    public enum eTabStyleFormat
    {
        /// <summary>
        /// CSS is zero and therefore the default export format.
        /// </summary>
        CSS,
        /// <summary>
        /// Less source file
        /// </summary>
        Less,
    }

    /// <summary>
    /// Used to handle different versions of the stylesheets 
    /// </summary>
    public enum eTabStyleVersion
    {
        /// <summary>
        /// First and Version201 share the value 201, so converting 201 back to a name is ambiguous.
        /// </summary>
        First = 201,
        Version201 = 201,
        Version210 = 210,
        /// <summary>
        /// Css less versions start from 300
        /// </summary>
        CSSLessVersion = 300,
    }

    /// <summary>
    /// A shared, persisted table style with XML and JSON forms.
    /// </summary>
    public interface ITabStyle : IDbObjectSharing, IXMLTransformable, IJSONTransformableVerbosable
    {
        bool IsDefault { get; }
        string RootClassName { get; set; }
	    /// <summary>
	    /// Definition holds the source text; GetCompiledDefinition returns its compiled form.
	    /// </summary>
	    string Definition { get; set; }

	    /// <summary>
	    /// Call after changing Definition so that Styles reflects the new text.
	    /// </summary>
	    void ReloadStyles ();
        global::EvnoTec.ICSSParser Styles { get; set; }
        /// <summary>
        /// Compare against eTabStyleVersion; CSSLessVersion marks where Less sources begin.
        /// </summary>
        int Version { get; }	    

        string GetCompiledDefinition();

        /// <summary>
        /// Writes into the caller's stream; the caller keeps ownership of it.
        /// </summary>
        void Export(eTabStyleFormat format, Stream outputStream);        
    }    
}
