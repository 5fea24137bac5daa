/*
 * Request to share one recording with one user, carrying a message and whether the recipient may
 * share it further.
 */
namespace MelraLin.ObvaNex.Dto
{
    public class CreateRecordingShareRequestDto
    {
        public CreateRecordingShareRequestDto()
        {
        }

        /// <summary>
        /// The parameter order puts message before allowReShare, unlike the property order, so
        /// positional calls must follow this signature.
        /// </summary>
        public CreateRecordingShareRequestDto(
            int recordingId,
            int sharedToUserId,
            string message,
            bool allowReShare)
        {
            RecordingId = recordingId;
            SharedToUserId = sharedToUserId;
            AllowReShare = allowReShare;
            Message = message;
        }

        public int RecordingId { get; set; }
        public int SharedToUserId { get; set; }
        public bool AllowReShare { get; set; }
        public string Message { get; set; }
    }
}
