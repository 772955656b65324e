using System;
using System.Linq;
using System.Web;
using System.Diagnostics;
using System.Reflection;
using System.Web.Mvc;
using System.IO;

namespace NorroVik.MVC.Helpers
{
    public static class ApplicationHelper
    {
        /// <summary>
        /// 0 = Not set;
        /// 1 = In Debug mode;
        /// 2 = In Release mode;
        /// </summary>
        private static float _debugMode;

        /// <summary>
        /// Include a user defined script, ex: test -> output /Scripts/test.js
        /// </summary>
        /// <param name="helper"></param>
        /// <param name="ScriptName"></param>
        /// <returns></returns>
        public static string IncludeScript(this HtmlHelper helper, string ScriptName)
        {
            TagBuilder link = new TagBuilder("script");
            link.Attributes.Add("src", FileNameToUrl(ScriptName, FileType.Javascript));
            // Normal render mode writes an explicit closing tag, which a script element needs even
            // when it has no body.
            return link.ToString(TagRenderMode.Normal);
        }

        /// <summary>
        /// Include a user defined stylesheet, ex: test -> output /Content/test.css
        /// </summary>
        /// <param name="helper"></param>
        /// <param name="StylesheetName"></param>
        /// <returns></returns>
        public static string IncludeStylesheet(this HtmlHelper helper, string StylesheetName)
        {
            TagBuilder link = new TagBuilder("link");
            link.Attributes.Add("rel", "stylesheet");
            link.Attributes.Add("type", "text/css");
            link.Attributes.Add("href", FileNameToUrl(StylesheetName, FileType.Stylesheet));
            return link.ToString(TagRenderMode.SelfClosing);
        }

        /// <summary>
        /// Include a user defined less, ex: test -> output /Content/test.less
        /// </summary>
        /// <param name="helper"></param>
        /// <param name="LessName"></param>
        /// <returns></returns>
        public static string IncludeLess(this HtmlHelper helper, string LessName)
        {
            TagBuilder link = new TagBuilder("link");
            // The "stylesheet/less" rel value is what the client-side less.js compiler looks for.
            // A plain "stylesheet" link would be treated as CSS.
            link.Attributes.Add("rel", "stylesheet/less");
            link.Attributes.Add("type", "text/css");
            link.Attributes.Add("href", FileNameToUrl(LessName, FileType.Less));
            return link.ToString(TagRenderMode.SelfClosing);
        }

        /// <summary>
        /// Get the content of the specified file.
        /// Usefull for templates to include them.
        /// </summary>
        /// <param name="helper"></param>
        /// <param name="FileName"></param>
        /// <returns></returns>
        public static string GetFileContent(this HtmlHelper helper, string FileName)
        {
            // The name is resolved relative to the application root, so a leading folder must be
            // part of FileName.
            string PathName = HttpContext.Current.Server.MapPath("~/" + FileName);
            if (System.IO.File.Exists(PathName))
            {
                StreamReader Reader = new StreamReader(PathName);
                string valeurOfReader = Reader.ReadToEnd();
                Reader.Close();
                return valeurOfReader;
            }
            // A missing file does not throw. Its mapped path is returned inside a message, and
            // that text is rendered where the content would have gone.
            return "Could not found the the file " + PathName;
        }
        
        #region Private Methods

        /// <summary>
        /// Generate from a file name the relative url
        /// ex: 
        /// - foundation.orbit -> Scripts/foundation.orbit-dev.js if DEBUG
        /// - foundation.orbit -> Scripts/foundation.orbit.js if RELEASE
        /// 
        /// Fallback to the non-dev version if the dev version is not found.
        /// 
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="TypeOfFile"></param>
        /// <returns></returns>
        private static string FileNameToUrl(string FileName, FileType TypeOfFile)
        {
            string ContentFileExtension = string.Empty;
            string ContentFilePath = string.Empty;

            // For a value outside the enum, the extension stays empty. EndsWith of an empty string
            // is true, so nothing is appended and the file is looked up at the root.
            switch (TypeOfFile)
            {
                case FileType.Javascript:
                    ContentFileExtension = ".js";
                    ContentFilePath = "Scripts";
                    break;
                case FileType.Stylesheet:
                    ContentFileExtension = ".css";
                    ContentFilePath = "Content";
                    break;
                case FileType.Less:
                    ContentFileExtension = ".less";
                    ContentFilePath = "Content";
                    break;
            }

            //Check if it have the extension, if not then add it
            string DefaultFileName = FileName;
            // A name already ending in the extension is used as given, so it never gets the "-dev"
            // variant, even in debug.
            if (!DefaultFileName.EndsWith(ContentFileExtension))
            {
                DefaultFileName = DefaultFileName + ContentFileExtension;

                //if we are in debug and the specified file is not the dev version
                if (!DefaultFileName.EndsWith("-dev" + ContentFileExtension) && IsDebug())
                {
                    // Only names given without an extension get the dev swap, e.g.
                    // "foundation.orbit" becomes "foundation.orbit.js" and then
                    // "foundation.orbit-dev.js". Replace acts on every occurrence of the extension
                    // text, not just the final one.
                    DefaultFileName = DefaultFileName.Replace(ContentFileExtension, "-dev" + ContentFileExtension);                    
                }
                    

            }

            //if file is an external file, abort and return
            if (DefaultFileName.IndexOf("/") > -1)
            {
                return DefaultFileName;
            }

            // MapPath needs a live request, so this helper only works while HttpContext.Current is
            // set.
            DefaultFileName = HttpContext.Current.Server.MapPath("~/" + ContentFilePath + "/" + DefaultFileName);

            string web_path = HttpContext.Current.Server.MapPath("~/");

            //If the dev version is not found, then include the normal file.
            if (!File.Exists(DefaultFileName))
                DefaultFileName = DefaultFileName.Replace("-dev" + ContentFileExtension, ContentFileExtension);

            //remove server path
            return DefaultFileName.Replace(web_path, "").Replace("\\", "/");
        }

        private enum FileType : int
        {
            Javascript = 1,
            Stylesheet = 2,
            Less = 3
        }

        public static bool IsRelease()
        {
            // The first call to either IsRelease or IsDebug fixes the mode in the shared static
            // field, and later calls of both return the cached value.
            if (_debugMode > 0) return _debugMode == 2;

            //Get debug mode
            Assembly myAssembly = Assembly.GetExecutingAssembly();
            object[] myAttributes = myAssembly.GetCustomAttributes(typeof(DebuggableAttribute), true);
            if (myAttributes == null || myAttributes.Length == 0)
            {
                _debugMode = 2;
                return true;
            }

            DebuggableAttribute myDebugAttribute = (DebuggableAttribute)myAttributes[0];
            // The build counts as release when the Default bit of the debugging flags is clear.
            if ((myDebugAttribute.DebuggingFlags & DebuggableAttribute.DebuggingModes.Default) == DebuggableAttribute.DebuggingModes.None)
            {
                _debugMode = 2;
                return true;
            }
            _debugMode = 1;
            return false;

        }

        public static bool IsDebug()
        {
            if (_debugMode > 0) return _debugMode == 1;

            //Get debug mode
            Assembly myAssembly = Assembly.GetExecutingAssembly();
            object[] myAttributes = myAssembly.GetCustomAttributes(typeof(DebuggableAttribute), true);
            if (myAttributes == null || myAttributes.Length == 0)
            {
                _debugMode = 1;
                return true;
            }

            DebuggableAttribute myDebugAttribute = (DebuggableAttribute)myAttributes[0];
            // The build counts as debug when JIT tracking is enabled.
            if (myDebugAttribute.IsJITTrackingEnabled)
            {
                _debugMode = 1;
                return true;
            }
            _debugMode = 2;
            return false;

        }

        #endregion

    }
}
