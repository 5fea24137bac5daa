using System;
using System.Net;

namespace MelraLin.ObvaNex.Client.Api
{
    /// <summary>
    /// Represents the result of a API HTTP request
    /// </summary>
    public class ApiResponse<T> : ApiResponse
    {
        private ApiResponse(
            T body, ApiResponseStatus status, int httpStatusCode, RequestResponseInfo info, string errorMessage,
            Exception errorException = null) : base(status, httpStatusCode, info, errorMessage, errorException)
        {
            Data = body;
        }

        /// <summary>
        /// Copies status, code, request info and error details from an untyped response and
        /// attaches the given body.
        /// </summary>
        public ApiResponse(T body, ApiResponse r) : this(
            body, r.Status, r.HttpStatusCode, r.RequestInfo, r.ErrorMessage, r.ErrorException)
        {
        }

        /// <summary>
        /// A completed exchange with its deserialized body; the status follows the HTTP code.
        /// </summary>
        public ApiResponse(RequestResponseInfo info, T body) : this(body, new ApiResponse(info))
        {
        }

        /// <summary>
        /// A completed exchange without a body, e.g. a failed one; Data stays the default of T.
        /// </summary>
        public ApiResponse(RequestResponseInfo info, Exception errorException) : this(
            default(T), StatusFromHttpCode(info.HttpStatusCode), info.HttpStatusCode, info,
            MessageFromHttpCode(info.HttpStatusCode), errorException)
        {
        }

        /// <summary>
        /// Result from the request when the request is successful.
        /// </summary>
        public T Data { get; }

        /// <summary>
        /// Hides the base CreateFailed so that typed callers get an ApiResponse&lt;T&gt;, with Data
        /// left as the default of T.
        /// </summary>
        public static new ApiResponse<T> CreateFailed(
            ApiResponseStatus status, int httpStatusCode, RequestResponseInfo info, string errorMessage,
            Exception errorException = null)
        {
            return new ApiResponse<T>(default(T), status, httpStatusCode, info, errorMessage, errorException);
        }

        public static ApiResponse<T> CreateSuccess(T body, RequestResponseInfo info, int statusCode = 200)
        {
            return new ApiResponse<T>(body, ApiResponseStatus.Success, statusCode, info, string.Empty);
        }
    }

    /// <summary>
    /// Represents the result of a API HTTP request
    /// </summary>
    public class ApiResponse
    {
        protected ApiResponse(
            ApiResponseStatus status, int httpStatusCode, RequestResponseInfo info, string errorMessage,
            Exception errorException = null)
        {
            Status = status;
            // Request info is mandatory even for failures, because ToString reads its fields
            // without null checks.
            RequestInfo = info ?? throw new ArgumentNullException(nameof(info),
                              "The request-response info is required. Even for failed requests, at least the request part of the info should be available.");
            ErrorMessage = errorMessage;
            ErrorException = errorException;
            HttpStatusCode = httpStatusCode;
        }

        /// <summary>
        /// A completed exchange: a 2xx code is Success, 404 Error_NotFound, 409 Conflict and any
        /// other code Error.
        /// </summary>
        public ApiResponse(RequestResponseInfo info) : this(
            StatusFromHttpCode(info.HttpStatusCode), info.HttpStatusCode, info, MessageFromHttpCode(info.HttpStatusCode))
        {
        }

        /// <summary>
        /// A request that failed without a usable reply; the request info is left empty.
        /// </summary>
        public ApiResponse(HttpStatusCode httpStatusCode, Exception errorException) : this(
            ApiResponseStatus.Error, (int) httpStatusCode, new RequestResponseInfo(), errorException?.Message, errorException)
        {
        }

        protected static ApiResponseStatus StatusFromHttpCode(int httpStatusCode)
        {
            if (httpStatusCode >= 200 && httpStatusCode < 300)
            {
                return ApiResponseStatus.Success;
            }

            switch ((HttpStatusCode) httpStatusCode)
            {
                case System.Net.HttpStatusCode.NotFound:
                    return ApiResponseStatus.Error_NotFound;
                case System.Net.HttpStatusCode.Conflict:
                    return ApiResponseStatus.Conflict;
                default:
                    return ApiResponseStatus.Error;
            }
        }

        protected static string MessageFromHttpCode(int httpStatusCode)
        {
            return StatusFromHttpCode(httpStatusCode) == ApiResponseStatus.Success
                ? string.Empty
                : $"HTTP {httpStatusCode} {(HttpStatusCode) httpStatusCode}";
        }

        /// <summary>
        /// If an exception was thrown performing the request
        /// </summary>
        public Exception ErrorException { get; }

        /// <summary>
        /// Error message associated if an exception was thrown or a HTTP request error occured
        /// </summary>
        public string ErrorMessage { get; }

        /// <summary>
        /// HTTP status code
        /// </summary>
        public int HttpStatusCode { get; }

        /// <summary>
        /// HTTP Request information
        /// </summary>
        public RequestResponseInfo RequestInfo { get; protected set; }

        /// <summary>
        /// Status of the API RequestInfo
        /// </summary>
        public ApiResponseStatus Status { get; }

        /// <summary>
        /// Use this method for when the request resulted in a status code that our application does not expect.
        /// Example: Login returned a 401 Unauthorized. The task failed and 'ApiResponse' is not a Success.
        /// Invalid credentials, or account does not exist, etc.
        /// </summary>
        /// <param name="status"></param>
        /// <param name="errorMessage"></param>
        /// <param name="errorException"></param>
        /// <param name="info"></param>
        /// <param name="httpStatusCode"></param>
        /// <returns></returns>
        public static ApiResponse CreateFailed(
            ApiResponseStatus status, int httpStatusCode, RequestResponseInfo info, string errorMessage,
            Exception errorException = null)
        {
            return new ApiResponse(status, httpStatusCode, info, errorMessage, errorException);
        }

        /// <summary>
        /// Use this method for successful REST calls
        /// </summary>
        /// <param name="info"></param>
        /// <param name="statusCode"></param>
        /// <returns></returns>
        public static ApiResponse CreateSuccess(RequestResponseInfo info, int statusCode = 200)
        {
            return new ApiResponse(ApiResponseStatus.Success, statusCode, info, string.Empty);
        }

        public override string ToString()
        {
            if (Status == ApiResponseStatus.Success)
            {
                return "Request was successful.";
            }

            // Codes outside the HttpStatusCode enum print as the plain number.
            var statusCode = ((HttpStatusCode) HttpStatusCode).ToString();
            return $@"Request error:
Status: {Status}
HTTP Status Code: {HttpStatusCode} {statusCode}
API Message: {ErrorMessage}
Exception: 
{ErrorException}

RESPONSE
================
Response headers:
{RequestInfo.ResponseHeadersText}

Response content:
{RequestInfo.ResponseContent}

REQUEST
================
Request URL: {RequestInfo.RequestMethod} {RequestInfo.RequestUrl}
Request headers: 
{RequestInfo.RequestHeadersText}

Request content:
{RequestInfo.RequestContent}


";
        }
    }
}
