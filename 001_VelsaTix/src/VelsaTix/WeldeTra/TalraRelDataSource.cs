/*
 * One data source with a read-only Id, a type, a survey, an order and a connection string, plus
 * Save and LastException.
 */
using System;

namespace VelsaTix.WeldeTra
{
    public enum eDataSourceType
    {
        QES,
        DIMENSION,
        MULTIQES,
        WAVE
    }

    public interface TalraRelDataSource
    {
        int Id { get; }
        string Name { get; set; }
        eDataSourceType Type { get; set; }
        int SurveyId { get; set; }
        int Order { get; set; }        
        string ConnectionString { get; set; }        
        
        bool Save();

        Exception LastException { get; }
    }
}
