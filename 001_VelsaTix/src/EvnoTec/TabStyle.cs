using System;
using EvroZo;
using LorreLio;
using TelneNo;
using MelveZo;
using WeldeTra;
using DalnoVia;

namespace EvnoTec
{
    /// <summary>
    /// Types of tabstyle known
    /// </summary>
    public enum eTabStyleVersion : int
    {
        /// <summary>
        /// First and Version201 share the value 201. From 300 onward, tab styles are written as
        /// LESS.
        /// </summary>
        First = 201,
        Version201 = 201,
        Version210 = 210,
        CSSLessVersion = 300
    }

    /// <summary>
    /// A structure of a tabstyle
    /// </summary>
    public interface ITabStyle : IDbObject, IXMLTransformable, IJSONTransformableVerbosable
    {
        /// <summary>
        /// Content of the file
        /// </summary>
        string Definition
        {
            set;
            get;
        }

        /// <summary>
        /// Cascaded CSS structure
        /// </summary>
        void ReloadStyles();
        /// <summary>
        /// Styles is the parsed form of Definition; ReloadStyles refreshes it after Definition
        /// changes.
        /// </summary>
        ICSSParser Styles
        {
            set;
            get;
        }

        /// <summary>
        /// Version of the tab style
        /// </summary>
        int Version { get; }

        /// <summary>
        /// File name of the tab style
        /// </summary>
        string FileName
        {
            set;
            get;
        }

        /// <summary>
        /// Directory where the file is located
        /// </summary>
        string DirectoryPath
        {
            set;
            get;
        }

        /// <summary>
        /// Gets the compiled definition of the tab style
        /// </summary>
        string GetCompiledDefinition(bool useLess = false);

        /// <summary>
        /// Gets the name of the tab style without extension
        /// </summary>
        string GetCleanName();

        /// <summary>
        /// Generates a tabstyle file depending on its content and its default directory & file name
        /// </summary>
        /// <returns></returns>
        bool Generate();

        /// <summary>
        /// Generates a tabstyle file depending on its content, its default file name and the specified directory
        /// </summary>
        /// <param name="DirectoryPath">Directory where the file will be generated</param>
        /// <returns></returns>
        bool Generate(string DirectoryPath);

        /// <summary>
        /// Generates a tabstyle file depending on its content, the specified directory and the specified file name
        /// </summary>
        /// <param name="DirectoryPath">Directory where the file will be generated</param>
        /// <param name="FileName">Name of the file</param>
        /// <returns></returns>
        bool Generate(string DirectoryPath, string FileName);
    }

    /// <summary>
    /// The tab styles of a user or a group
    /// </summary>
    public interface ITabStyleCollection : IBasicList<ITabStyle>, IJSONTransformableVerbosable
    {
    }
}
