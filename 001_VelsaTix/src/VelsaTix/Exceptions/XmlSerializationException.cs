/*
 * Four exceptions for failures to save, serialize, load and copy, each naming the object's
 * friendly type. The incomplete-context save exception derives from CouldNotSaveException, so a
 * handler catching CouldNotSaveException also catches it; the other three derive directly from
 * Exception.
 */
using System;
using VelsaTix.DataAccessLayer;

namespace VelsaTix.Exceptions
{
    public class CouldNotSaveIncompleteContextException : CouldNotSaveException
    {
        /// <summary>
        /// Uses the object-plus-message constructor of CouldNotSaveException, giving for example
        /// "Could not save `Q1` survey. Incomplete context".
        /// </summary>
        public CouldNotSaveIncompleteContextException(IDbObject dbObject) : base(dbObject, "Incomplete context")
        {
        }
    }

    public class CouldNotSerializeToXmlException : Exception
    {
        public CouldNotSerializeToXmlException(IDbObject dbObject)
            : base(string.Format("Could not serialize the {0} to xml.", dbObject.FriendlyTypeName))
        {
        }

        /// <summary>
        /// The detail follows the fixed text after a period and a space.
        /// </summary>
        public CouldNotSerializeToXmlException(IDbObject dbObject, string message)
            : base(string.Format("Could not serialize the {0} to xml. {1}", dbObject.FriendlyTypeName, message))
        {
        }
    }

    public class CouldNotLoadIncompleteContextException : Exception
    {
        public CouldNotLoadIncompleteContextException(IDbObject dbObject) : base(
            string.Format("Could not load the {0}, the context is incomplete", dbObject.FriendlyTypeName))
        {
        }
    }

    public class CouldNotCopyTargetSurveyUndefinedException : Exception
    {
        public CouldNotCopyTargetSurveyUndefinedException(IDbObject dbObject)
            : base(
                string.Format("Could not copy the {0}. The target survey is undefined.", dbObject.FriendlyTypeName))
        {
        }
    }
}
