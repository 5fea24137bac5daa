namespace TelnoRen.Licensing.Core.Infralution
{
    /// <summary>
    /// The query parameters of a request to the licence server.
    /// </summary>
    public static class ApiRequest
    {
        public enum Parameter
        {
            /// <summary>Request protocol version.</summary>
            p,
            /// <summary>Licence key.</summary>
            k,
            /// <summary>Machine id.</summary>
            m,
            /// <summary>Program version.</summary>
            v,
            /// <summary>Request id.</summary>
            id,
            /// <summary>Whether beta versions count as newer versions.</summary>
            beta,
            /// <summary>Product number.</summary>
            product,
            /// <summary>Operating system version.</summary>
            osversion,
        }
    }
}
