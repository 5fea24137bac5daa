/*
 * Carries a profile thumbnail's publication status; its only constructor requires that status.
 */
namespace MelraLin.ObvaNex.Dto
{
    public class PublishUserProfileThumbnailResponseDto
    {
        public PublishUserProfileThumbnailResponseDto(
            PublicationStatus publicationStatus)
        {
            PublicationStatus = publicationStatus;
        }

        public PublicationStatus PublicationStatus { get; set; }
    }
}
