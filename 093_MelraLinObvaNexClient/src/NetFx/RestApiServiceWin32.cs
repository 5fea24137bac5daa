/*
 * Sends REST calls through HttpClient: each of the eight public verb methods fixes an HTTP method
 * and hands off to one of two RequestAsync paths. Each call builds a new client with the base
 * address, a 30-second timeout and an Authorization header taken from the credentials provider. It
 * then turns the request's resource, query map and content into a message with a JSON body. The
 * typed path parses the body of a success response into T, while the untyped path only wraps the
 * response info. Failures other than cancellation, aggregates and ApiResponseException are logged
 * and rethrown as ApiResponseException with status 500.
 */
using MelraLin.Logging;
using MelraLin.Networking;
using MelraLin.ObvaNex.Client.Api;
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace MelraLin.ObvaNex.Client.NetFx;

public class RestApiServiceFactoryWin32 : IRestApiServiceFactory
{
    public IRestApiService Create(Uri baseUri, IOnlineCredentialsProvider onlineCredentialsProvider, INetworkActivityService networkActivityService = null)
    {
        // Every call returns a new service bound to the given base address and credentials
        // provider.
        return new RestApiServiceWin32(baseUri, onlineCredentialsProvider);
    }
}

public class RestApiServiceWin32 : IRestApiService
{
    /// <summary>
    /// Read on every request in CreateHttpClient to choose between bearer and basic authorization.
    /// </summary>
    private readonly IOnlineCredentialsProvider _credentialsProvider;

    /// <summary>
    /// Set as each client's BaseAddress, so the relative ApiResource of a request is resolved
    /// against it.
    /// </summary>
    private readonly Uri _baseUri;
    private readonly ILog _logger = LogManager.GetLogger<RestApiServiceWin32>();

    public RestApiServiceWin32(Uri baseUri, IOnlineCredentialsProvider credentialsProvider)
    {
        _baseUri = baseUri;
        _credentialsProvider = credentialsProvider;
    }

    /// <summary>
    /// The overloads with T parse a success body into T; the overloads without it return status and
    /// content only.
    /// </summary>
    public Task<ApiResponse<T>> PostAsync<T>(IRestApiRequest request, CancellationToken cancellationToken = default) 
        where T : new()
    {
        return RequestAsync<T>(HttpMethod.Post, request, cancellationToken);
    }
        
    public Task<ApiResponse<T>> PutAsync<T>(IRestApiRequest request, CancellationToken cancellationToken = default) 
        where T : new()
    {
        return RequestAsync<T>(HttpMethod.Put, request, cancellationToken);
    }

    public Task<ApiResponse<T>> GetAsync<T>(IRestApiRequest request, CancellationToken cancellationToken = default) 
        where T : new()
    {
        return RequestAsync<T>(HttpMethod.Get, request, cancellationToken);
    }

    public Task<ApiResponse<T>> DeleteAsync<T>(IRestApiRequest request, CancellationToken cancellationToken = default) 
        where T : new()
    {
        return RequestAsync<T>(HttpMethod.Delete, request, cancellationToken);
    }

    public Task<ApiResponse> PostAsync(IRestApiRequest request, CancellationToken cancellationToken = default)
    {
        return RequestAsync(HttpMethod.Post, request, cancellationToken);
    }

    public Task<ApiResponse> PutAsync(IRestApiRequest request, CancellationToken cancellationToken = default)
    {
        return RequestAsync(HttpMethod.Put, request, cancellationToken);
    }

    public Task<ApiResponse> GetAsync(IRestApiRequest request, CancellationToken cancellationToken = default)
    {
        return RequestAsync(HttpMethod.Get, request, cancellationToken);
    }

    public Task<ApiResponse> DeleteAsync(IRestApiRequest request, CancellationToken cancellationToken = default)
    {
        return RequestAsync(HttpMethod.Delete, request, cancellationToken);
    }

    /// <summary>
    /// HttpUtility encodes a space as '+' and '&amp;' as '%26', so "a b&amp;c" becomes "a+b%26c";
    /// null throws instead of returning an empty string.
    /// </summary>
    public string UrlEncode(string data)
    {
        if (data == null) throw new ArgumentNullException(nameof(data));

        return HttpUtility.UrlEncode(data);
    }

    /// <summary>
    /// Empty or whitespace-only content throws ArgumentNullException, so a success response with an
    /// empty body in the typed path reaches the catch-all there and surfaces as an
    /// ApiResponseException with status 500.
    /// </summary>
    public T DeserializeResponse<T>(string responseContent)
    {
        if (string.IsNullOrWhiteSpace(responseContent))
        {
            throw new ArgumentNullException(nameof(responseContent));
        }

        return JsonConvert.DeserializeObject<T>(responseContent);
    }

    /// <summary>
    /// The client and its handler are disposed by the using block in RequestAsync, so nothing is
    /// shared between calls.
    /// </summary>
    private HttpClient CreateHttpClient()
    {
        var handler = new HttpClientHandler();

        var httpClient = new HttpClient(handler)
        {
            BaseAddress = _baseUri,
            Timeout = TimeSpan.FromSeconds(30)
        };

        // Only a BearerLoginCredentialsProvider sends a bearer token; any other provider is sent
        // as Basic with its user name and password.
        if (_credentialsProvider is BearerLoginCredentialsProvider provider)
        {
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", provider.Token);
        }
        else
        {
            // For example, user "a" and password "b" give "a:b", which encodes to "YTpi";
            // characters outside ASCII become '?' before encoding.
            var authToken = string.Concat(_credentialsProvider.UserName, ":", _credentialsProvider.Password);
            var encodedAuthToken = Convert.ToBase64String(Encoding.ASCII.GetBytes(authToken));
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", encodedAuthToken);
        }

        return httpClient;
    }

    private HttpRequestMessage CreateRequestMessage(HttpMethod method, IRestApiRequest apiRequest)
    {
        // ApiResource is taken as a relative URI and resolved against the client's BaseAddress
        // when the request is sent.
        var uri = apiRequest.ApiResource;

        // A null or empty query map leaves the resource unchanged; a map with a = "1" and b = "x
        // y" appends "?a=1&b=x+y".
        if (apiRequest.QueryParameters != null && apiRequest.QueryParameters.Any())
        {
            uri += $"?{ToQueryString(apiRequest.QueryParameters)}";
        }

        var requestMessage = new HttpRequestMessage(method, uri);

        // Content is serialized with Json.NET's default settings and sent as UTF-8
        // application/json; null content leaves the message without a body.
        if (apiRequest.Content != null)
        {
            var bodyObject = JsonConvert.SerializeObject(apiRequest.Content);
            requestMessage.Content = new StringContent(bodyObject, Encoding.UTF8, "application/json");
        }

        return requestMessage;
    }

    private static string ToQueryString(Dictionary<string, string> dictionary)
    {
        // An empty collection from ParseQueryString produces a URL-encoded string of the form
        // name=value&name=value when ToString is called.
        var nameValueCollection = HttpUtility.ParseQueryString(string.Empty);

        foreach (var pair in dictionary)
        {
            nameValueCollection[pair.Key] = pair.Value;
        }

        return nameValueCollection.ToString();
    }

    /// <summary>
    /// On success the body becomes T; on failure the response carries the passed exception, which
    /// the callers in this class leave null.
    /// </summary>
    private async Task<ApiResponse<T>> GetApiResponse<T>(HttpResponseMessage response, Exception exception = null)
    {
        var responseInfo = await RequestResponseInfo.CreateAsync(response).ConfigureAwait(false);

        if (responseInfo.IsSuccessStatusCode)
        {
            var data = DeserializeResponse<T>(responseInfo.ResponseContent);
            return new ApiResponse<T>(responseInfo, data);
        }

        return new ApiResponse<T>(responseInfo, exception);
    }

    private async Task<ApiResponse> GetApiResponse(HttpResponseMessage response)
    {
        var responseInfo = await RequestResponseInfo.CreateAsync(response).ConfigureAwait(false);

        return new ApiResponse(responseInfo);
    }

    /// <summary>
    /// An already-cancelled token throws here, before any client or message is created.
    /// </summary>
    private async Task<ApiResponse<T>> RequestAsync<T>(HttpMethod method, IRestApiRequest apiRequest, CancellationToken cancellationToken = default) where T : new()
    {
        cancellationToken.ThrowIfCancellationRequested();

        _logger.TraceFormat("RequestAsync<T>(): {0} {1}", method, apiRequest.ApiResource);

        using (var client = CreateHttpClient())
        {
            var requestMessage = CreateRequestMessage(method, apiRequest);

            try
            {
                // GetApiResponse reads the body inside this block, before the response and the
                // client are disposed.
                using (var response = await client.SendAsync(requestMessage, cancellationToken).ConfigureAwait(false))
                {
                    return await GetApiResponse<T>(response).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation passes through without logging or wrapping, including the 30-second
                // timeout, which HttpClient reports as TaskCanceledException.
                throw;
            }
            catch (AggregateException ex)
            {
                // The first inner exception of the flattened aggregate is thrown unlogged, and
                // throwing it here skips the catch blocks below.
                var exception = ex.Flatten().InnerException ?? ex;
                throw exception;
            }
            catch (ApiResponseException ex)
            {
                // An ApiResponseException is logged and rethrown as it is, so it is not wrapped a
                // second time.
                _logger.Error(ex, "RequestAsync<T>(): Failed");
                throw;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "RequestAsync<T>(): Failed");
                // Any other failure, such as a network error or a JSON parse error, becomes status
                // 500, with the original exception held both in the response and as the inner
                // exception.
                throw new ApiResponseException(new ApiResponse(HttpStatusCode.InternalServerError, ex), ex);
            }
        }
    }

    /// <summary>
    /// Follows the typed RequestAsync step for step, including the order of its catch blocks, but
    /// returns the response without parsing the body.
    /// </summary>
    private async Task<ApiResponse> RequestAsync(HttpMethod method, IRestApiRequest apiRequest, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        _logger.TraceFormat("RequestAsync(): {0} {1}", method, apiRequest.ApiResource);

        using (var client = CreateHttpClient())
        {
            var requestMessage = CreateRequestMessage(method, apiRequest);

            try
            {
                using (var response = await client.SendAsync(requestMessage, cancellationToken).ConfigureAwait(false))
                {
                    return await GetApiResponse(response).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (AggregateException ex)
            {
                var exception = ex.Flatten().InnerException ?? ex;
                // As in the typed path, the unwrapped inner exception is thrown without logging.
                throw exception;
            }
            catch (ApiResponseException ex)
            {
                _logger.Error(ex, "RequestAsync(): Failed");
                throw;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "RequestAsync(): Failed");
                throw new ApiResponseException(new ApiResponse(HttpStatusCode.InternalServerError, ex), ex);
            }
        }
    }
}
