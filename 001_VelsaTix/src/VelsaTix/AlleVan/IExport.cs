/*
 * An exporter takes data tables one sheet at a time through AddSheet, then exposes the result as
 * Output or the Outputs list, along with LastException.
 */
using System;
using System.Runtime.InteropServices;
using MelveZo;

namespace VelsaTix.AlleVan
{
    [ComVisible(false)]
    public interface IExport
    {
        /// <summary>
        /// global:: is needed because AlleVan alone would resolve to VelsaTix.AlleVan inside this
        /// namespace.
        /// </summary>
        bool AddSheet(global::AlleVan.IExportDataTable dataTable);
        void ResetCache();
        void Close();

        Exception LastException { get; }        
        string Output { get; }
        IBasicList<string> Outputs { get; }
    }
}
