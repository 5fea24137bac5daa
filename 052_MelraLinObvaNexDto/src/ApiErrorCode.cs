/*
 * Lists error codes the API reports; specific codes are the HTTP status times 1000 plus a running
 * number, as 404001.
 */
namespace MelraLin.ObvaNex.Dto
{
    public enum ApiErrorCode
    {
        Undefined = 0,
        HttpStatusCode = 1,
        NotFound_Recording = 404001,
        NotFound_VideosAssociatedButAllAreMissing = 404002,
        NotFound_NoVideosAssociatedWithRecording = 404003,


        Conflict_CreateUser_UsernameAlreadyExists = 409001,
        
        Forbidden_CreateRecordingFailed_QuotaExceeded = 403001,
    }
}
