using System.Collections.Generic;
using System.Linq;

namespace MelraLin.ObvaNex.Client.Api
{
    /// <summary>
    /// Holds one web call's address, method, headers and bodies, with headers also rendered as text
    /// for diagnostics.
    /// </summary>
    public class RequestResponseInfo
    {
        public RequestResponseInfo() { }

        public RequestResponseInfo(
            string requestUrl,
            Dictionary<string, object> requestHeaders,
            string requestContent,
            Dictionary<string, object> responseHeaders,
            string responseContent,
            string requestMethod
            )
        {
            RequestUrl = requestUrl;

            if (requestHeaders != null)
            {
                // Each header becomes "Key: Value" on its own line, so two headers give "A: 1\nB:
                // 2". A null dictionary leaves the text null, while an empty one gives an empty
                // string.
                RequestHeadersText = string.Join("\n", requestHeaders.Select(a => $"{a.Key}: {a.Value}"));
            }

            RequestContent = requestContent;

            if (responseHeaders != null)
            {
                ResponseHeadersText = string.Join("\n", responseHeaders.Select(a => $"{a.Key}: {a.Value}"));
            }

            ResponseContent = responseContent;

            RequestHeaders = requestHeaders;
            RequestMethod = requestMethod;
            ResponseHeaders = responseHeaders;
        }

        public string RequestContent { get; }
        /// <summary>
        /// The text forms are computed once in the constructor, so replacing a dictionary later
        /// does not update them.
        /// </summary>
        public Dictionary<string, object> RequestHeaders { get; set; }
        public string RequestHeadersText { get; }
        public string RequestMethod { get; }
        public string RequestUrl { get; }
        public string ResponseContent { get; }
        public Dictionary<string, object> ResponseHeaders { get; set; }
        public string ResponseHeadersText { get; }
    }
}
