/*
 * Column names of survey-owned portfolios, adding settings and version columns.
 */
using System;

namespace VelsaTix.DataAccessLayer.Schemas
{
    public interface IPortfoliosTable : ITableSchemaEntityBelongsToSurvey
    {
        string Settings { get; }
        string Version { get; }
    }
}
