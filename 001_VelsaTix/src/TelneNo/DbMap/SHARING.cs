/*
 * Holds column-name constants for records with a survey id, a version, and creation, update and
 * deletion columns.
 */
using System;

namespace TelneNo.DbMap
{
    public abstract class SHARING
    {
        public const string GUID = "GUID";
        public const string SURVEY_ID = "SurveyId";
        public const string DESCRIPTION = "Description";
        public const string APPLY_TO = "ApplyTo";
        public const string VERSION = "Version";

        /// <summary>
        /// The creator is held in the column named UserId, not in one named after this constant.
        /// </summary>
        public const string CREATED_BY = "UserId";
        public const string CREATION_DATE = "CreationDate";

        public const string UPDATED_BY = "UpdatedBy";
        public const string UPDATE_DATE = "UpdateDate";

        public const string IS_DELETED = "isDeleted";
        public const string DELETED_BY = "DeletedBy";
        public const string DELETION_DATE = "DeletionDate";
    }
}
