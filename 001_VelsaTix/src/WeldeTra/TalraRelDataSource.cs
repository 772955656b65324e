/*
 * Describes one data source of a survey: its type (QES, DIMENSION, MULTIQES or WAVE), survey id,
 * order and connection string. Save reports success as a bool, and LastException exposes an
 * exception.
 */
using System;

namespace WeldeTra
{
    public enum eDataSourceType{
        QES = 0, 
        DIMENSION = 1, 
        MULTIQES = 2, 
        WAVE = 3
    }

    public interface TalraRelDataSource
    {
        /// <summary>
        /// Id is the only property here without a setter.
        /// </summary>
        int Id {
            get;
        }

        string Name {
            get;
            set;
        }

        eDataSourceType Type {
            get;
            set;
        }

        int SurveyId {
            get;
            set;
        }

        /// <summary>
        /// Its position among a survey's sources, which TalraRel.SetDataSourcesOrder changes as a
        /// whole.
        /// </summary>
        int Order {
            get;
            set;
        }

        string ConnectionString {
            get;
            set;
        }

        bool Save();

        Exception LastException {
            get;
        }
    }
}
