/*
 * Turns RestSharp client, request and response objects into RequestResponseInfo records used for
 * error reporting. The failed-request form fills in the URL, header parameters, body and method;
 * the response form adds the response headers and content, and takes the request details from
 * response.Request. A null client gives a record whose fields are all null.
 */
using System;
using System.Linq;
using MelraLin.ObvaNex.Client.Api;
using MelraLin.ObvaNex.Client.Extensions;
using RestSharp;

namespace MelraLin.ObvaNex.Client.NetFx
{
    public static class RestSharpExtensions
    {
        public static RequestResponseInfo CreateRequestResponseInfoFromFailedRequest(this IRestClient client, IRestRequest request)
        {
            if(client == null || request == null)
                return new RequestResponseInfo(null, null, null, null, null, null);
            
            // Only header parameters are kept, and ToDictionary throws if two of them share a
            // name.
            var requestUrl = client.BaseUrl.Append(request.Resource).ToString();
            var requestParams = request.Parameters
                .Where(p => p.Type == ParameterType.HttpHeader)
                .ToDictionary(p => p.Name, p => p.Value);
            // Only a string-valued body is kept; a body of any other type becomes null through the
            // as-cast.
            string requestContent = request.Parameters.FirstOrDefault(p => p.Type == ParameterType.RequestBody)?.Value as string;

            return new RequestResponseInfo(requestUrl, requestParams, requestContent, null, null, request.Method.ToString());
        }

        public static RequestResponseInfo CreateRequestResponseInfoFromResponse(this IRestClient client, IRestResponse response, IRestRequest request)
        {
            if (client == null)
                return new RequestResponseInfo(null, null, null, null, null, null);

            // A null response falls back to the request-only record, which is itself all null when
            // request is null.
            if (response == null)
                return client.CreateRequestResponseInfoFromFailedRequest(request);

            // Get response info.
            var responseUrl = client.BaseUrl.Append(response.Request.Resource).ToString();
            var responseHeaders = response.Headers
                .Where(h => h.Type == ParameterType.HttpHeader)
                .ToDictionary(h => h.Name, header => header.Value);

            // Get request info. (This may not be known if the response came back bad, depending on where the failure occurred).
            var requestParams = response.Request.Parameters
                .Where(p => p.Type == ParameterType.HttpHeader)
                .ToDictionary(p => p.Name, p => p.Value);
            // Request details come from response.Request, not from the request argument, which is
            // used only when there is no response.
            string requestContent = response.Request.Parameters.FirstOrDefault(p => p.Type == ParameterType.RequestBody)?.Value as string;

            return new RequestResponseInfo(
                responseUrl,
                requestParams,
                requestContent,
                responseHeaders,
                response.Content,
                response.Request.Method.ToString());
        }
    }
}
