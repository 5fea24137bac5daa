/*
 * Result of storing a profile thumbnail: its id, URL and file size. The constructor takes the id
 * first, although Id is declared last.
 */
namespace MelraLin.ObvaNex.Dto
{
    public class PostUserProfileThumbnailDto
    {
        public string ThumbnailUrl { get; set; }
        public long ThumbnailFileSize { get; set; }

        public PostUserProfileThumbnailDto()
        {
        }

        public PostUserProfileThumbnailDto(int id, string thumbnailUrl, long thumbnailFileSize)
        {
            ThumbnailUrl = thumbnailUrl;
            ThumbnailFileSize = thumbnailFileSize;
            Id = id;
        }

        public int Id { get; set; }
    }
}
