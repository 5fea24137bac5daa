/*
 * One notification bundling an output with its job and the job's input file.
 */
namespace MelraLin.ObvaNex.Dto.Zencoder
{
    public class OutputNotificationDto
    {
        public NotificationOutput output { get; set; }

        public NotificationJob job { get; set; }

        public NotificationJobInput input { get; set; }
    }
}
