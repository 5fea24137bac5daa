/*
 * Response wrapper with one NotificationJob, under the lowercase property name job.
 */
namespace MelraLin.ObvaNex.Dto.Zencoder
{
    public class GetJobResponseDto
    {
        public NotificationJob job { get; set; }
    }
}
