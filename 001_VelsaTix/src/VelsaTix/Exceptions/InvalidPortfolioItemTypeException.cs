/*
 * Exception for an invalid portfolio item type, passing the caller's message through unchanged.
 */
using System;


namespace VelsaTix.Exceptions
{
    public class InvalidPortfolioItemTypeException : Exception
    {
        public InvalidPortfolioItemTypeException(string message)
            : base(message)
        {
        }
    }
}
