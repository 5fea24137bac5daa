// Stand-in for Google.GData.Client (GData .NET client): a request the service did not carry out.
using System;

namespace Google.GData.Client
{
    public class GDataRequestException : Exception
    {
        public GDataRequestException(string message)
            : base(message)
        {
        }

        public GDataRequestException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
