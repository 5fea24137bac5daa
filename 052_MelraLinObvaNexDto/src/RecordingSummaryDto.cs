/*
 * Title and thumbnail URL of a recording; its single constructor requires both values.
 */
namespace MelraLin.ObvaNex.Dto
{
    public class RecordingSummaryDto
    {
        public RecordingSummaryDto(string title, string thumbnailUrl)
        {
            Title = title;
            ThumbnailUrl = thumbnailUrl;
        }

        public string Title { get; set; }
        public string ThumbnailUrl { get; set; }
    }
}
