/*
 * Exception for failures to obtain a response from the remote license service; its three
 * constructors only pass message and inner exception to Exception.
 */
using System;

namespace TelnoRen.Licensing
{
    public sealed class FailedToGetRemoteLicenseResponseException : Exception
    {
        public FailedToGetRemoteLicenseResponseException()
        {
        }
        public FailedToGetRemoteLicenseResponseException(string message)
            : base(message) { }
        public FailedToGetRemoteLicenseResponseException(string message, Exception innerException)
            : base(message, innerException) { }
    }
}
