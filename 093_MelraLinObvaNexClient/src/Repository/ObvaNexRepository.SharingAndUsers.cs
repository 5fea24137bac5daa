/*
 * Wraps remote API calls for publishing recordings, marking shared recordings read or unread,
 * sharing recordings, password reset, profile lookup, user search and sign-up. Each method writes
 * a trace line, gets an API client from _clientFactory, awaits one API call and hands the response
 * to VerifyResponse with a label. Methods returning data return what VerifyResponse gives back.
 * Password reset and sign-up use the factory's unauthenticated client, and all other methods await
 * CreateAsync for theirs.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Logging;
using MelraLin.ObvaNex.Client.Api;
using MelraLin.ObvaNex.Dto;

namespace MelraLin.ObvaNex.Client.Repository
{
  public partial class ObvaNexRepository : IObvaNexRepository
  {
    #region MyRegion
    public async Task<PublishRecordingResponseDto> PublishRecording(int recordingId, CancellationToken cancellationToken)
    {
      _logger.TraceFormat("PublishRecording(): RecordingID {0}", recordingId);

      var apiClient = await _clientFactory.CreateAsync();

      var response = await apiClient.PublishRecording(recordingId, cancellationToken);

      // Returns VerifyResponse's result directly rather than the raw response.
      return apiClient.VerifyResponse(response, nameof(PublishRecording));
    }
    #endregion

    public async Task MarkSharedRecordingAsRead(int recordingID, CancellationToken cancellationToken)
    {
      _logger.TraceFormat("MarkSharedRecordingAsRead(): RecordingID {0}", recordingID);

      var apiClient = await _clientFactory.CreateAsync();

      // Passing true sets the share request to read; the next method reuses this call with false.
      var response = await apiClient.MarkRecordingShareRequestAsRead(recordingID, true, cancellationToken);

      apiClient.VerifyResponse(response, nameof(MarkSharedRecordingAsRead));
    }

    public async Task MarkSharedRecordingAsNotRead(int recordingID, CancellationToken cancellationToken)
    {
      _logger.TraceFormat("MarkSharedRecordingAsNotRead(): RecordingID {0}", recordingID);

      var apiClient = await _clientFactory.CreateAsync();

      // Same API call as MarkSharedRecordingAsRead, with the flag false to mark the request
      // unread.
      var response = await apiClient.MarkRecordingShareRequestAsRead(recordingID, false, cancellationToken);

      apiClient.VerifyResponse(response, nameof(MarkSharedRecordingAsNotRead));
    }

    public async Task ResetPassword(ResetPasswordDto resetPasswordDto, CancellationToken cancellationToken)
    {
      // Reads resetPasswordDto.Email before any client is created, so a null dto throws here
      // without reaching the API.
      _logger.TraceFormat("ResetPassword(): Email {0}", resetPasswordDto.Email);

      // Got synchronously from the factory, unlike the awaited CreateAsync used elsewhere.
      var apiClient = _clientFactory.GetUnauthenticatedApiClient();

      var response = await apiClient.SendResetPasswordEmail(resetPasswordDto, cancellationToken);

      apiClient.VerifyResponse (response, nameof(ResetPassword));
    }

    public async Task<UserProfileSummaryDto> GetUserProfileSummaryForIDAsync(int userProfileID, CancellationToken token)
    {
      _logger.TraceFormat("GetUserProfileSummaryForIDAsync(): UserProfileID {0}", userProfileID);
      var apiClient = await _clientFactory.CreateAsync();

      var response = await apiClient.GetUserProfileSummaryFromIDAsync(userProfileID, token);

      var result = apiClient.VerifyResponse(response, nameof(GetUserProfileSummaryForIDAsync));

      return result;
    }

    public async Task<SearchUsersResultDto> SearchUsersAsync(string searchString, int limit, int offset, CancellationToken cancellationToken)
    {
      _logger.TraceFormat("SearchUsersAsync(): SearcString {0}", searchString);
      var apiClient = await _clientFactory.CreateAsync();

      // Limit and offset are passed through unchanged, with no range check in this method.
      var response = await apiClient.SearchUsersAsync(searchString, limit, offset, cancellationToken);

      var result = apiClient.VerifyResponse(response, nameof(SearchUsersAsync));

      return result;
    }

    public async Task<CreateRecordingShareRequestResultDto> ShareRecording(CreateRecordingShareRequestDto dto, CancellationToken cancellationToken)
    {
      _logger.TraceFormat("ShareRecording(): RecordingID {0}", dto.RecordingId);

      var apiClient = await _clientFactory.CreateAsync();

      var response = await apiClient.CreateRecordingShareRequestAsync(dto, cancellationToken);

      var result = apiClient.VerifyResponse(response, nameof(ShareRecording));

      return result;
    }

    public async Task<ApiResponse<SignInResultDto>> SignUpNewUser(SignInDto signInDto, CancellationToken cancellationToken)
    {
      // Logs only the method name, with no fields from signInDto.
      _logger.Trace("SignUpNewUser()");

      var apiClient = _clientFactory.GetUnauthenticatedApiClient();

      var response = await apiClient.SigninUser(signInDto, cancellationToken);

      // The label is the API client's method name, not this method's, and VerifyResponse's return
      // value is discarded; the whole ApiResponse wrapper goes back to the caller.
      apiClient.VerifyResponse(response, nameof(IObvaNexApiClient.SigninUser));

      return response;
    }
  }
}
