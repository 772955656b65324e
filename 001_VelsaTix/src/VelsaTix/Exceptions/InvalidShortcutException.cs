/*
 * Exception carrying the fixed message "Invalid shortcut" and no other data.
 */
using System;


namespace VelsaTix.Exceptions
{
    public class InvalidShortcutException : Exception
    {
        public InvalidShortcutException()
            : base("Invalid shortcut")
        {
        }
    }
}
