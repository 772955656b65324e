/*
 * Exception for an item that could not be found. Each of the three constructors fills one message
 * template: type only, name plus type, or numeric id plus type.
 */
using System;

using VelsaTix.Process;


namespace VelsaTix.Exceptions
{
    public class CouldNotFoundItemException : Exception
    {
        private const string DefaultMessage = @"Could not found the {0}";
        /// <summary>
        /// The type goes in {1} and the id in {0}, so itemId 42 with type "survey" gives "Could not
        /// found the survey with the id `42`".
        /// </summary>
        private const string DefaultMessageId = @"Could not found the {1} with the id `{0}`";
        private const string DefaultMessageName = @"Could not found `{0}` {1}";

        public CouldNotFoundItemException(string itemType)
            : base(string.Format(DefaultMessage, itemType))
        {
        }

        public CouldNotFoundItemException(string itemName, string itemType)
            : base(string.Format(DefaultMessageName, itemName, itemType))
        {
        }

        public CouldNotFoundItemException(int itemId, string itemType)
            : base(string.Format(DefaultMessageId, itemId, itemType))
        {
        }
    }
}
