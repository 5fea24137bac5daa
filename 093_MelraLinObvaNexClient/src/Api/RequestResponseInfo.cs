/*
 * Captures one HTTP exchange as plain strings and dictionaries for inspection after the call.
 * CreateAsync takes a finished HttpResponseMessage, copies the headers of its request and of the
 * response into dictionaries and reads both bodies as text. It then passes everything to the full
 * constructor, which flattens each header dictionary into text. The status code is set last and
 * drives IsSuccessStatusCode.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace MelraLin.ObvaNex.Client.Api
{
    public class RequestResponseInfo
    {
        public RequestResponseInfo() { }

        /// <summary>
        /// The header text is built here once; a null header dictionary leaves its text property
        /// null.
        /// </summary>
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
                // Each entry becomes a "Key: Value" line, so {Accept: text/plain, X-Id: 7} gives
                // "Accept: text/plain\nX-Id: 7".
                RequestHeadersText = string.Join("\n", requestHeaders.Select(a => $"{a.Key}: {a.Value}"));
            }

            RequestContent = requestContent;

            if (responseHeaders != null)
            {
                ResponseHeadersText = string.Join("\n", responseHeaders.Select(a => $"{a.Key}: {a.Value}"));
            }

            ResponseContent = responseContent;

            // The dictionaries are kept as passed, and their setters do not rebuild the text
            // properties.
            RequestHeaders = requestHeaders;
            RequestMethod = requestMethod;
            ResponseHeaders = responseHeaders;
        }

        /// <summary>
        /// Reads a finished HttpClient exchange: request line, both header sets, both bodies and
        /// the status code.
        /// </summary>
        public static async Task<RequestResponseInfo> CreateAsync(HttpResponseMessage response)
        {
            var request = response.RequestMessage;

            var requestHeaders = new Dictionary<string, object>();
            string requestContent = null;
            if (request != null)
            {
                // Only request.Headers is copied; headers on the request content, such as its
                // content type, are not.
                foreach (var header in request.Headers)
                {
                    // A header with several values is stored as one comma-separated string, e.g.
                    // "gzip, br".
                    requestHeaders[header.Key] = string.Join(", ", header.Value);
                }

                if (request.Content != null)
                {
                    requestContent = await request.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
            }

            var responseHeaders = new Dictionary<string, object>();
            foreach (var header in response.Headers)
            {
                responseHeaders[header.Key] = string.Join(", ", header.Value);
            }

            string responseContent = null;
            if (response.Content != null)
            {
                // Content headers go into the same dictionary, so a key present in both sets keeps
                // the content value.
                foreach (var header in response.Content.Headers)
                {
                    responseHeaders[header.Key] = string.Join(", ", header.Value);
                }

                responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }

            // HttpStatusCode has a private setter, so it is assigned in this object initializer;
            // either public constructor leaves it 0.
            return new RequestResponseInfo(request?.RequestUri?.ToString(), requestHeaders, requestContent,
                                           responseHeaders, responseContent, request?.Method.Method)
            {
                HttpStatusCode = (int) response.StatusCode
            };
        }

        /// <summary>
        /// The HTTP status of the reply; 0 when there was none.
        /// </summary>
        public int HttpStatusCode { get; private set; }

        /// <summary>
        /// This range covers 200 through 299, so 204 counts as success while 300 and the default 0
        /// do not.
        /// </summary>
        public bool IsSuccessStatusCode => HttpStatusCode >= 200 && HttpStatusCode < 300;

        public string RequestContent { get; }
        public Dictionary<string, object> RequestHeaders { get; set; }
        public string RequestHeadersText { get; }
        public string RequestMethod { get; }
        public string RequestUrl { get; }
        public string ResponseContent { get; }
        public Dictionary<string, object> ResponseHeaders { get; set; }
        public string ResponseHeadersText { get; }
    }
}
