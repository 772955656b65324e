/*
 * Exception for an item missing in the context of a task. Every message starts from the task's
 * Name, then adds the item type, optionally with the item's name or numeric id.
 */
using System;

using VelsaTix.Process;


namespace VelsaTix.Exceptions
{
    public class CouldNotFoundItemForTaskException : Exception
    {
        private const string DefaultMessage = @"Could not found the {1} for the task `{0}`";
        /// <summary>
        /// Placeholders are {0} task name, {1} id and {2} type, so the type appears first in the
        /// text even though it is passed last.
        /// </summary>
        private const string DefaultMessageId = @"Could not found the {2} with the id `{1} for the task `{0}`";
        private const string DefaultMessageName = @"Could not found `{1}` {2} for the task `{0}`";

        public CouldNotFoundItemForTaskException(ITask task, string itemType)
            : base(string.Format(DefaultMessage, task.Name, itemType))
        {
        }

        public CouldNotFoundItemForTaskException(ITask task, string itemName, string itemType)
            : base(string.Format(DefaultMessageName, task.Name, itemName, itemType))
        { 
        }

        public CouldNotFoundItemForTaskException(ITask task, int itemId, string itemType)
            : base(string.Format(DefaultMessageId, task.Name, itemId, itemType))
        {
        }
    }
}
