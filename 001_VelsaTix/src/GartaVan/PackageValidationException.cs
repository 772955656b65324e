/*
 * Exception type for package validation failures; each constructor passes its message, inner
 * exception or serialization data straight to the matching Exception constructor.
 */
using System;
using System.Runtime.Serialization;

namespace GartaVan
{
    public class PackageValidationException : Exception
    {
        public PackageValidationException() : base()
        {
        }

        public PackageValidationException(string message) : base(message)
        {
        }

        public PackageValidationException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected PackageValidationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
