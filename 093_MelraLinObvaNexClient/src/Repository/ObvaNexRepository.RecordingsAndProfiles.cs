/*
 * Exposes recording and user-profile lookups as async repository calls over an API client. Each
 * method writes a trace entry, awaits a new client from the factory, issues one API request and
 * returns whatever the client's VerifyResponse yields for that response, labelled with the calling
 * method's name. The only state the methods share is the logger and the factory; the cancellation
 * token goes to the request, not to client creation.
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
        /// <summary>
        /// Calls the single-recording endpoint with the given ID and with user relations requested.
        /// </summary>
        public async Task<RecordingDto> GetRecordingForUserAsync(int userProfileID, CancellationToken cancellationToken)
        {
            this._logger.TraceFormat($"GetRecordingForUserAsync(): UserProfileID {userProfileID}");

            // A client is created per call rather than kept in a field, so each request starts
            // from whatever the factory hands out at that moment.
            var client = await _clientFactory.CreateAsync();
            var response = await client.GetRecordingFromIdAsync(userProfileID, cancellationToken, true);
            // The method name passed here is the label VerifyResponse receives, so it stays
            // correct under renames through nameof.
            return client.VerifyResponse(response, nameof(GetRecordingForUserAsync));
        }

        /// <summary>
        /// With no token and no flag given, this runs uncancellable and requests user relations,
        /// the same as passing true explicitly.
        /// </summary>
        public async Task<RecordingDto> GetRecordingFromIdAsync(int recordingId, CancellationToken cancellationToken = default, bool includeUserRelations = true)
        {
            this._logger.TraceFormat($"GetRecordingFromIdAsync(): RecordingID {recordingId}");

            var client = await _clientFactory.CreateAsync();
            var response = await client.GetRecordingFromIdAsync(recordingId, cancellationToken, includeUserRelations);
            return client.VerifyResponse(response, nameof(GetRecordingFromIdAsync));
        }

        /// <summary>
        /// Takes no ID; which profile comes back is decided entirely by the client call.
        /// </summary>
        public async Task<UserProfileDto> GetUserProfileAsync(CancellationToken cancellationToken)
        {
            this._logger.Trace("GetUserProfileAsync()");

            var client = await this._clientFactory.CreateAsync();
            var response = await client.GetUserProfileAsync(cancellationToken);
            return client.VerifyResponse(response, nameof(GetUserProfileAsync));
        }



        public async Task<UserProfileSummaryDto> GetUserProfileSummaryAsync(int userProfileID, CancellationToken token)
        {
            // Unlike its neighbours, this trace entry does not include the ID it looks up.
            this._logger.Trace("GetUserProfileSummaryAsync()");

            var client = await this._clientFactory.CreateAsync();
            var response = await client.GetUserProfileSummaryFromIDAsync(userProfileID, token);
            return client.VerifyResponse(response, nameof(GetUserProfileSummaryAsync));
        }

        public async Task<UserProfileDto> GetUserProfileForIDAsync(int userProfileID, CancellationToken token)
        {
            this._logger.TraceFormat($"GetUserProfileForIDAsync(): UserProfileID {userProfileID}");

            var client = await _clientFactory.CreateAsync();
            var response = await client.GetUserProfileFromIDAsync(userProfileID, token);
            return client.VerifyResponse(response, nameof(GetUserProfileForIDAsync));
        }

        /// <summary>
        /// Sends the same request as GetRecordingFromIdAsync with user relations on, but reports
        /// under its own name.
        /// </summary>
        public async Task<RecordingDto> GetRecordingInformation(int recordingID, CancellationToken cancellationToken)
        {
            this._logger.TraceFormat($"GetRecordingsForUserAsync(): RecordingID {recordingID}");

            var client = await _clientFactory.CreateAsync();
            var response = await client.GetRecordingFromIdAsync(recordingID, cancellationToken, true);
            return client.VerifyResponse(response, nameof(GetRecordingInformation));
        }

        public async Task<GetRecordingsResponseDto> GetRecordingsForUserAsync(int userProfileID, int offset, int limit, CancellationToken cancellationToken)
        {
            this._logger.TraceFormat($"GetRecordingsForUserAsync(): UserProfileID {userProfileID}");

            var client = await _clientFactory.CreateAsync();
            // Offset and limit are forwarded unchecked, so any paging bounds are left to the API.
            var response = await client.GetRecordingsForUserAsync(userProfileID, offset, limit, cancellationToken, true);
            return client.VerifyResponse(response, nameof(GetRecordingsForUserAsync));
        }

        public async Task<RecordingMediaDto> GetRecordingDownloadInfo(int recordingID, CancellationToken cancellationToken)
        {
            this._logger.TraceFormat($"GetRecordingDownloadInfo(): RecordingID {recordingID}");

            var client = await _clientFactory.CreateAsync();
            // Uses the media-info endpoint rather than the recording endpoint.
            var response = await client.GetRecordingMediaInfoAsync(recordingID, cancellationToken);
            return client.VerifyResponse(response, nameof(GetRecordingDownloadInfo));
        }
    }
}
