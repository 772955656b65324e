/*
 * Exception for a file that could not be generated; the message quotes the file name in backticks.
 */
using System;
using VelsaTix.DataAccessLayer;

namespace VelsaTix.Exceptions
{
    public class CouldNotGenerateFileException : Exception
    {
        public CouldNotGenerateFileException(string fileName) : base(string.Format("Could not generate the `{0}` file", fileName))
        {
        }
    }
}
