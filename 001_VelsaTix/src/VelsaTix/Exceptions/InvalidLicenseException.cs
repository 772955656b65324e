/*
 * Parameterless exception carrying a fixed invalid-license message.
 */
using System;

namespace VelsaTix.Exceptions
{
    public class InvalidLicenseException : Exception
    {
        public InvalidLicenseException(): base(string.Format("Invalid license"))
        {
        }
    }
}
