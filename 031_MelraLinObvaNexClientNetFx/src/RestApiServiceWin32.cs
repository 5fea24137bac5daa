/*
 * Sends REST calls to one base URI through RestSharp and wraps each result as an ApiResponse.
 * Every public verb method delegates to one of two RequestAsync overloads, which build a fresh
 * authenticated client and a JSON request per call, execute it inside a network-activity scope,
 * and classify the reply by status in GetApiResponse. The typed overload then parses the response
 * content with Json.NET, so parse errors surface as ApiResponseException. Other failures, apart
 * from cancellation, are logged and rethrown as an ApiResponseException with status HttpError and
 * code 0. The instance keeps only its constructor arguments, so calls share no mutable state.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Logging;
using MelraLin.Networking;
using MelraLin.Networking.Extensions;
using MelraLin.ObvaNex.Client.Api;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Authenticators;
using RestSharp.Deserializers;
using IRestResponse = RestSharp.IRestResponse;

namespace MelraLin.ObvaNex.Client.NetFx
{
    public class RestApiServiceWin32 : IRestApiService
    {
        private readonly ILog _logger = LogManager.GetLogger<RestApiServiceWin32>();

        private readonly Uri _baseUri;
        /// <summary>
        /// Read again on every request, so a bearer token is picked up when each client is built,
        /// not once at construction.
        /// </summary>
        private readonly IOnlineCredentialsProvider _credentialsProvider;
        private readonly INetworkActivityService _networkActivityService;

        public RestApiServiceWin32(
            Uri baseUri,
            IOnlineCredentialsProvider credentialsProvider,
            INetworkActivityService networkActivityService)
        {
            _baseUri = baseUri;
            _credentialsProvider = credentialsProvider;
            _networkActivityService = networkActivityService;
        }

        /// <summary>
        /// Parses a caller-supplied JSON string with Json.NET's default settings; null is rejected
        /// here before it reaches JsonConvert.
        /// </summary>
        public T DeserializeResponse<T>(string responseContent)
        {
            if(responseContent == null) throw new ArgumentNullException(nameof(responseContent));

            return JsonConvert.DeserializeObject<T>(responseContent);
        }

        /// <summary>
        /// The four typed verb methods differ only in the Method they pass; the
        /// parameterless-constructor constraint on T is carried through to RequestAsync&lt;T&gt;.
        /// </summary>
        public Task<ApiResponse<T>> PostAsync<T>(
            IRestApiRequest request,
            CancellationToken cancellationToken = default(CancellationToken)) where T : new()
        {
            return RequestAsync<T>(Method.POST, request, cancellationToken);
        }

        public Task<ApiResponse<T>> PutAsync<T>(
            IRestApiRequest request,
            CancellationToken cancellationToken = default(CancellationToken)) where T : new()
        {
            return RequestAsync<T>(Method.PUT, request, cancellationToken);
        }

        public Task<ApiResponse<T>> GetAsync<T>(
            IRestApiRequest request,
            CancellationToken cancellationToken = default(CancellationToken)) where T : new()
        {
            return RequestAsync<T>(Method.GET, request, cancellationToken);
        }

        public Task<ApiResponse<T>> DeleteAsync<T>(
            IRestApiRequest request,
            CancellationToken cancellationToken = default(CancellationToken)) where T : new()
        {
            return RequestAsync<T>(Method.DELETE, request, cancellationToken);
        }

        /// <summary>
        /// The untyped variants return status and request/response details without parsing the
        /// response body into an object.
        /// </summary>
        public Task<ApiResponse> PostAsync(
            IRestApiRequest request,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            return RequestAsync(Method.POST, request, cancellationToken);
        }

        public Task<ApiResponse> PutAsync(
            IRestApiRequest request,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            return RequestAsync(Method.PUT, request, cancellationToken);
        }

        public Task<ApiResponse> GetAsync(
            IRestApiRequest request,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            return RequestAsync(Method.GET, request, cancellationToken);
        }

        public Task<ApiResponse> DeleteAsync(
            IRestApiRequest request,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            return RequestAsync(Method.DELETE, request, cancellationToken);
        }

        /// <summary>
        /// Encodes with the HttpUtility port that ships inside RestSharp; a null input throws here
        /// rather than being passed to the encoder.
        /// </summary>
        public string UrlEncode(string data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            return RestSharp.Extensions.MonoHttp.HttpUtility.UrlEncode(data);
        }

        private async Task<ApiResponse<T>> RequestAsync<T>(
                Method method,
                IRestApiRequest apiRequest,
                CancellationToken cancellationToken = default(CancellationToken)) where T : new()
        {
            _logger.TraceFormat("RequestAsync<T>(): {0} {1}", method, apiRequest.ApiResource);

            // Client and request creation sit outside the try below, so an exception from either
            // reaches the caller unlogged and unwrapped.
            var client = CreateApiHttpClient();

            // Checked before the request is built, so a token that is already cancelled throws
            // OperationCanceledException with no network traffic and no logging.
            cancellationToken.ThrowIfCancellationRequested();

            IRestRequest request = CreateRequestJson(method, apiRequest);

            try
            {
                // The scope covers both the network call and the classification of the response,
                // and is disposed however the block is left.
                using (_networkActivityService.CreateScope())
                {
                    IRestResponse response = await client.ExecuteTaskAsync(request, cancellationToken);

                    // Deserialization failures arrive as an ApiResponseException carrying the
                    // response, which is passed on unwrapped.
                    return GetApiResponse<T>(client, response, request);
                }
            }
            catch (OperationCanceledException)
            {
                // Must stay ahead of the catch-all below, which would otherwise wrap cancellation
                // into an ApiResponseException; here it passes through unlogged.
                throw;
            }
            catch (AggregateException ex)
            {
                // This may hide the real cancellation exception, making it difficult to determine if it was cancel or not
                if (ex.InnerException is OperationCanceledException) { throw ex.InnerException; }
                // Only an inner OperationCanceledException is unwrapped; any other aggregate is
                // rethrown as it is, without logging.
                throw;
            }
            catch (ApiResponseException ex)
            {
                _logger.Error(ex, "RequestAsync<T>(): Failed");
                // This already carries a failed ApiResponse, for example from a content parse
                // error, so it is logged and rethrown rather than wrapped a second time.
                throw;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "RequestAsync<T>(): Failed");
                // No response exists at this point, so the failure is reported with status
                // HttpError, code 0 and request-only details, and the original exception is kept
                // as the inner exception.
                throw new ApiResponseException(
                    ApiResponse.CreateFailed(
                        ApiResponseStatus.HttpError,
                        0,
                        client.CreateRequestResponseInfoFromFailedRequest(request),
                        "An exception occured."),
                    ex);
            }
        }

        /// <summary>
        /// Mirrors RequestAsync&lt;T&gt; step for step, including the cancellation and exception
        /// handling, but returns the classified ApiResponse without parsing the content.
        /// </summary>
        private async Task<ApiResponse> RequestAsync(
            Method method,
            IRestApiRequest apiRequest,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            _logger.TraceFormat("RequestAsync(): {0} {1}", method, apiRequest.ApiResource);

            var client = CreateApiHttpClient();

            cancellationToken.ThrowIfCancellationRequested();

            IRestRequest request = CreateRequestJson(method, apiRequest);

            try
            {
                using (_networkActivityService.CreateScope())
                {
                    IRestResponse response = await client.ExecuteTaskAsync(request, cancellationToken);

                    return GetApiResponse(client, response, request);
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (AggregateException ex)
            {
                // This may hide the real cancellation exception, making it difficult to determine if it was cancel or not
                if (ex.InnerException is OperationCanceledException) { throw ex.InnerException; }
                throw;
            }
            catch (ApiResponseException ex)
            {
                _logger.Error(ex, "RequestAsync<T>(): Failed");
                throw;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "RequestAsync(): Failed");
                throw new ApiResponseException(
                    ApiResponse.CreateFailed(
                        ApiResponseStatus.HttpError,
                        0,
                        client.CreateRequestResponseInfoFromFailedRequest(request),
                        "An exception occured."),
                    ex);
            }
        }

        private RestClient CreateApiHttpClient()
        {
            // ReSharper disable once UseObjectOrCollectionInitializer
            var client = CreateClientBasedOnAuthentication();

            //Not using .AddHandler because AddHandler adds the handler to the start of a list of serializers
            //The 1st serializer is applied first, and if it can handle it, then it uses it
            //By clearing and then adding these 3 handlers, they are matched in a specific order

            client.ClearHandlers();

            // Json.NET takes JSON, RestSharp's XmlDeserializer takes XML, and the "*" entry sends
            // every other content type to Json.NET as well.
            client.AddHandler("application/json", new NewtonsoftJsonDeserializer());
            client.AddHandler("application/xml", new XmlDeserializer());
            client.AddHandler("*", new NewtonsoftJsonDeserializer());

            return client;
        }

        private RestClient CreateClientBasedOnAuthentication()
        {
            RestClient client;

            // A BearerLoginCredentialsProvider gets a JWT authenticator built from its Token; any
            // other provider is used for HTTP Basic with its user name and password.
            if (_credentialsProvider is BearerLoginCredentialsProvider bearerCredentialsProvider)
            {
                client = new RestClient(_baseUri.ToString())
                {
                    Authenticator = new JwtAuthenticator(bearerCredentialsProvider.Token)
                };
            }
            else
            {
                client = new RestClient(_baseUri.ToString())
                {
                    Authenticator = new HttpBasicAuthenticator(_credentialsProvider.UserName, _credentialsProvider.Password)
                };
            }

            return client;
        }

        private IRestRequest CreateRequestJson(Method method, IRestApiRequest apiRequest)
        {
            IRestRequest request = new RestRequest();
            // Both headers ask for the verbose OData JSON format; the Content-Type also declares
            // UTF-8.
            request.AddHeader("Accept", "application/json; odata=verbose");
            request.AddHeader("Content-Type", "application/json; odata=verbose; charset=utf-8");
            request.JsonSerializer = new NewtonsoftJsonSerializer();
            request.Resource = apiRequest.ApiResource;

            // Auto-add any query parameters on the end of the route.
            if (apiRequest.QueryParameters != null)
            {
                // For keys "a" and "b" this yields "a={a}&b={b}"; each placeholder is then filled
                // by the UrlSegment parameter of the same name added below. An empty but non-null
                // dictionary still appends a bare "?".
                var queryString = string.Join("&", apiRequest.QueryParameters.Keys.Select(p => p + "={" + p + "}"));
                request.Resource = request.Resource + "?" + queryString;

                foreach (var kvPair in apiRequest.QueryParameters)
                {
                    request.AddParameter(kvPair.Key, kvPair.Value, ParameterType.UrlSegment);
                }
            }

            if (apiRequest.Content != null)
            {
                // The body is written by the NewtonsoftJsonSerializer set above; with null Content
                // the request carries no body.
                request.RequestFormat = DataFormat.Json;
                request.AddBody(apiRequest.Content);
            }

            // Fixed timeout of 30 seconds, given to RestSharp as 30000 milliseconds.
            request.Timeout = (int)TimeSpan.FromSeconds(30).TotalMilliseconds;
            request.Method = method;

            return request;
        }

        /// <summary>
        /// The response is classified first and its content is then parsed whatever the status, so
        /// a body that is not valid JSON for T throws even on an HTTP failure.
        /// </summary>
        private ApiResponse<T> GetApiResponse<T>(IRestClient client, IRestResponse response, IRestRequest request)
        {
            var apiResponse = GetApiResponse(client, response, request);

            return new ApiResponse<T>(this.GetResponseContentAs<T>(apiResponse), apiResponse);
        }

        private ApiResponse GetApiResponse(IRestClient client, IRestResponse response, IRestRequest request)
        {
            // Built before the null check because the extension copes with a null response by
            // describing the request alone.
            var requestResponseInfo = client.CreateRequestResponseInfoFromResponse(response, request);

            if (response == null)
            {
                return ApiResponse.CreateFailed(
                    ApiResponseStatus.HttpError,
                    0,
                    requestResponseInfo,
                    "RequestAsync failed hard, response was null.");
            }

            // Checks run in order: 2xx succeeds, 3xx is Redirection, then RestSharp's TimedOut or
            // Aborted state, then the status code decides. A 404 that completed ends as
            // ResourceNotFound, and a 500 ends as HttpError.
            int httpStatusCode = (int)response.StatusCode;

            if (IsSuccessStatusCode((int)response.StatusCode))
            {
                return ApiResponse.CreateSuccess(requestResponseInfo, httpStatusCode);
            }
            if (IsRedirectionStatusCode((int)response.StatusCode))
            {
                return ApiResponse.CreateFailed(ApiResponseStatus.Redirection, httpStatusCode, requestResponseInfo, "Redirected.");
            }
            switch (response.ResponseStatus)
            {
                case ResponseStatus.TimedOut:
                    return ApiResponse.CreateFailed(ApiResponseStatus.RequestTimedOut, httpStatusCode, requestResponseInfo, "Timed out.");
                case ResponseStatus.Aborted:
                    return ApiResponse.CreateFailed(ApiResponseStatus.RequestAborted, httpStatusCode, requestResponseInfo, "Aborted.");
            }

            // Holds the numeric and named status together with RestSharp's own error message and
            // exception, either of which may be empty.
            var failureMsg = $"RequestAsync failed with HTTP {(int)response.StatusCode}: {response.StatusCode}\r\n"
                             + $"Client error: {response.ErrorMessage}\r\n"
                             + $"Client exception: {response.ErrorException}";

            return ApiResponse.CreateFailed(
                GetResponseStatusFromHttpStatusCode(httpStatusCode), 
                httpStatusCode,
                requestResponseInfo,
                failureMsg);
        }

        /// <summary>
        /// Any parse exception is logged with the request method and URL, then rethrown as
        /// ApiResponseException carrying the response that was already classified.
        /// </summary>
        private T GetResponseContentAs<T>(ApiResponse r)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(r.RequestInfo.ResponseContent);
            }
            catch (Exception deserializeException)
            {
                _logger.ErrorFormat(deserializeException, "GetApiResponse(): Deserialization failed for request [{0} {1}].", r.RequestInfo.RequestMethod, r.RequestInfo.RequestUrl);

                throw new ApiResponseException(r, "Deserialization failed.", deserializeException);
            }
        }

        /// <summary>
        /// Only 404 gets its own status; every other code that reaches this method maps to
        /// HttpError.
        /// </summary>
        private static ApiResponseStatus GetResponseStatusFromHttpStatusCode(int httpStatusCode)
        {
            return (HttpStatusCode)httpStatusCode == HttpStatusCode.NotFound
                ? ApiResponseStatus.ResourceNotFound
                : ApiResponseStatus.HttpError;
        }

        /// <summary>
        /// 300 up to 399 inclusive, so 304 counts as a redirection.
        /// </summary>
        private static bool IsRedirectionStatusCode(int statusCode)
        {
            return statusCode >= 300 && statusCode < 400;
        }

        /// <summary>
        /// 200 up to 299 inclusive, so 204 counts as a success.
        /// </summary>
        private static bool IsSuccessStatusCode(int statusCode)
        {
            return statusCode >= 200 && statusCode < 300;
        }
    }
}
