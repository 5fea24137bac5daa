/*
 * Share request states; Undefined is 0 and the rest follow as 1 to 3.
 */
namespace MelraLin.ObvaNex.Dto.Enums
{
    public enum RecordingShareRequestStatus
    {
        Undefined = 0,
        Pending,
        Accepted,
        Declined,
    }
}
