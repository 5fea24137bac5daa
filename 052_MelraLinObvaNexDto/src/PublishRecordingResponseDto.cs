/*
 * Carries a recording's publication status; the empty constructor leaves the status at the enum's
 * default value.
 */
namespace MelraLin.ObvaNex.Dto
{
    public class PublishRecordingResponseDto
    {
        public PublishRecordingResponseDto()
        {
        }

        public PublishRecordingResponseDto(PublicationStatus publicationStatus)
        {
            PublicationStatus = publicationStatus;
        }

        public PublicationStatus PublicationStatus { get; set; }
    }
}
