/*
 * An indexed, counted list of export charts that grows through Add; no removal member is declared.
 */
using System;

namespace AlleVan
{
    public interface IExportChartCollection
    {
        void Add(IExportChart Chart);
        IExportChart this[int Index] { set; get; }
        int Count { get; }
    }
}
