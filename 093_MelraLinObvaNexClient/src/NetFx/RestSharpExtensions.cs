/*
 * Builds a RequestResponseInfo snapshot of a RestSharp call for diagnostics. The snapshot holds
 * the URL (the client base address plus the request resource), the header parameters, a string
 * body if there is one and the HTTP method. When a response exists, it also holds the response
 * headers and content. Without a response, the response path falls back to the failed-request
 * path, and both paths return an empty RequestResponseInfo when the client is null.
 */
using MelraLin.ObvaNex.Client.Api;
using MelraLin.ObvaNex.Client.Extensions;

using JetBrains.Annotations;

using RestSharp;

using System;
using System.Linq;
using System.Net.Http;


namespace MelraLin.ObvaNex.Client.NetFx
{
    public static class RestSharpExtensions
    {
        [Pure]
        public static RequestResponseInfo CreateRequestResponseInfoFromFailedRequest(this RestClient client, RestRequest request)
        {
            // A null client or request yields an empty info instead of throwing.
            if (client == null || request == null)
                return new RequestResponseInfo();

            var url = client.BaseUrl.Append(request.Resource).ToString();

            var requestParams = request.Parameters
                    .Where(p => p.Type == ParameterType.HttpHeader)
                    .ToDictionary(p => p.Name!, p => p.Value);

            // The body is kept only when its value is a string; any other body object becomes
            // null.
            var requestBody = request.Parameters.FirstOrDefault(p => p.Type == ParameterType.RequestBody)?.Value as string;

            // Response headers and content are null because no response was received.
            var info = new RequestResponseInfo(url, requestParams, requestBody, null, null, request.Method.ToString());
            return info;
        }


        [Pure]
        public static RequestResponseInfo CreateRequestResponseInfoFromResponse(this RestClient client, RestResponse response, RestRequest request)
        {
            if (client == null)
                return new RequestResponseInfo();

            // The passed request is used only here; below, everything comes from the request
            // attached to the response.
            if (response == null)
                return client.CreateRequestResponseInfoFromFailedRequest(request);

            var url = client.BaseUrl.Append(response.Request.Resource).ToString();

            var responseHeaders = response.Headers
                .Where(h => h.Type == ParameterType.HttpHeader)
                .GroupBy(p => p.Name!, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(h => h.Key, header => (object?)header.Last().Value, StringComparer.OrdinalIgnoreCase);

            var requestParams = response.Request.Parameters
                .Where(p => p.Type == ParameterType.HttpHeader)
                .GroupBy(p => p.Name!, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(h => h.Key, header => (object?)header.Last().Value, StringComparer.OrdinalIgnoreCase);

            var requestBody = response.Request.Parameters.FirstOrDefault(p => p.Type == ParameterType.RequestBody)?.Value as string;

            var info = new RequestResponseInfo(url, requestParams, requestBody, responseHeaders, response.Content, response.Request.Method.ToString());
            return info;
        }
    }
}
