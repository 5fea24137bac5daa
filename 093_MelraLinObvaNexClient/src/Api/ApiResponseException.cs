/*
 * Wraps an ApiResponse in an exception whose message holds the HTTP code, its status-code name and
 * the response status, plus an optional caller message. Each constructor stores the response and
 * sets ErrorDto to an Undefined error code. Code in the same assembly may replace ErrorDto later,
 * but never with null. ToString overrides the Exception default, so it prints the response's own
 * report instead of the stack trace and inner exception.
 */
using System;
using MelraLin.ObvaNex.Dto;

namespace MelraLin.ObvaNex.Client.Api
{
    /// <summary>
    /// In an ApiResponseException, the input should always be the base ApiResponse.
    /// The generic ApiResponse<T> should never be used because result data is not
    /// required (a Failed, Timeout, UnknownException result will never have data)
    /// </summary>
    public class ApiResponseException : Exception
    {
        private ErrorDto _errorDto;

        /// <summary>
        /// apiResponse must not be null, because the message builder reads its code and status
        /// before this body runs.
        /// </summary>
        public ApiResponseException(ApiResponse apiResponse, string message, Exception exception = null)
            : base(GenerateExceptionMessage(apiResponse, message), exception)
        {
            ApiResponse = apiResponse;
            ErrorDto = new ErrorDto(ApiErrorCode.Undefined);
        }

        public ApiResponseException(ApiResponse apiResponse, Exception exception)
            : base(GenerateExceptionMessage(apiResponse), exception)
        {
            ApiResponse = apiResponse;
            ErrorDto = new ErrorDto(ApiErrorCode.Undefined);
        }

        public ApiResponseException(ApiResponse apiResponse)
            : base(GenerateExceptionMessage(apiResponse))
        {
            ApiResponse = apiResponse;
            ErrorDto = new ErrorDto(ApiErrorCode.Undefined);
        }

        public ApiResponse ApiResponse { get; private set; }

        public ErrorDto ErrorDto
        {
            get { return _errorDto; }
            // Rejecting null keeps ErrorDto non-null for any caller after construction.
            internal set { _errorDto = value ?? throw new ArgumentNullException(nameof(value)); }
        }

        public override string ToString()
        {
            return "ApiResponseException:\n" + ApiResponse;
        }

        private static string GenerateExceptionMessage(ApiResponse apiResponse, string message)
        {
            // For code 404, status Error_NotFound and message "x", this gives "HTTP 404 NotFound,
            // status [Error_NotFound], message: [x]"; a code with no HttpStatusCode member shows
            // as its number.
            return
                $"HTTP {apiResponse.HttpStatusCode} {((System.Net.HttpStatusCode)apiResponse.HttpStatusCode)}, status [{apiResponse.Status}], message: [{message}]";
        }

        private static string GenerateExceptionMessage(ApiResponse apiResponse)
        {
            return
                $"HTTP {apiResponse.HttpStatusCode} {((System.Net.HttpStatusCode)apiResponse.HttpStatusCode)}, status [{apiResponse.Status}]";
        }
    }
}
