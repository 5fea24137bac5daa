/*
 * Turns a failed API response into an ApiResponseException, trying to read the server's error body
 * as an ErrorDto. One overload handles untyped responses and just returns on success; the generic
 * one returns the response data on success. The calling method's name, supplied through
 * CallerMemberName, prefixes the exception message.
 */
using System;
using System.Runtime.CompilerServices;
using MelraLin.ObvaNex.Client.Api;
using MelraLin.ObvaNex.Dto;


namespace MelraLin.ObvaNex.Client.IdServer
{
    public static class IdServerApiClientExtensions
    {
        public static void VerifyResponse(this IdServerApiClient client, ApiResponse response, [CallerMemberName]string callingMethod = null)
        {
            if (response.Status == ApiResponseStatus.Success) { return; }
            
            var message = callingMethod + " Failed";
            ErrorDto errorDto;
            try
            {
                // If the body can't be deserialized, the exception is swallowed and an empty
                // ErrorDto is attached, so the caller still gets the ApiResponseException with the
                // original response.
                errorDto = client.RestApiService.DeserializeResponse<ErrorDto>(response.RequestInfo.ResponseContent);
            }
            catch (Exception)
            {
                errorDto = new ErrorDto();
            }
            throw new ApiResponseException(response, message){ ErrorDto = errorDto};
        }

        public static T VerifyResponse<T>(this IdServerApiClient client, ApiResponse<T> response, [CallerMemberName]string callingMethod = null)
        {
            // Unlike the untyped overload, nulls are checked up front and fail with
            // ArgumentNullException instead of a later null dereference.
            if (client == null) { throw new ArgumentNullException("client");}
            if (response == null) { throw new ArgumentNullException("response");}

            if (response.Status == ApiResponseStatus.Success) { return response.Data; }

            // When called from GetAccessTokenHttpFromIdServerWithExternalAsync, for example, the
            // message becomes "GetAccessTokenHttpFromIdServerWithExternalAsync Failed".
            var message = callingMethod + " Failed";
            ErrorDto errorDto;
            try
            {
                errorDto = client.RestApiService.DeserializeResponse<ErrorDto>(response.RequestInfo.ResponseContent);
            }
            catch (Exception)
            {
                errorDto = new ErrorDto();
            }
            throw new ApiResponseException(response, message){ ErrorDto = errorDto};
        }
    }
}
