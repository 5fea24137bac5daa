/*
 * Pairs the create-recording response with the recording DTO from one create-and-upload operation.
 */
using MelraLin.Networking;
using MelraLin.ObvaNex.Dto;

namespace MelraLin.ObvaNex.Client.Api.Recording
{
    public class CreateAndUploadRecordingResult
    {
        public PostRecordingSuccessDto CreateRecordingResult { get; set; }
        public RecordingDto RecordingDto { get; set; }
    }
}
