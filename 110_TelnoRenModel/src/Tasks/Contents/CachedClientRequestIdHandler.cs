using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MotionCatalyst.Logging;

namespace TelnoRen.Model.Tasks.Contents
{
    /// <summary>
    /// Removes the x-ms-client-request-id of a response when it does not match the one
    /// sent with the request, as happens when a cached response echoes an earlier id.
    /// </summary>
    internal sealed class CachedClientRequestIdHandler : DelegatingHandler
    {
        private const string ClientRequestIdHeader = "x-ms-client-request-id";

        public CachedClientRequestIdHandler(HttpMessageHandler innerHandler) : base(innerHandler) { }

        protected override async Task<HttpResponseMessage> SendAsync(
            HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);

            // The check applies only when both the request and the response carry the header;
            // otherwise the response passes through unchanged.
            if (request.Headers.TryGetValues(ClientRequestIdHeader, out var sentValues) &&
                response.Headers.TryGetValues(ClientRequestIdHeader, out var echoedValues))
            {
                var sent = sentValues.FirstOrDefault();
                var echoed = echoedValues.FirstOrDefault();

                // Only the first value of each header is compared, ignoring case, so "ABC" and
                // "abc" count as the same id.
                if (!string.Equals(sent, echoed, System.StringComparison.OrdinalIgnoreCase))
                {
                    // Only the mismatching response header is dropped; the request keeps its id.
                    response.Headers.Remove(ClientRequestIdHeader);
                    Log.Model.Debug($"Ignored cached client request id | Sent {sent} | Echoed {echoed}");
                }
            }

            return response;
        }
    }
}
