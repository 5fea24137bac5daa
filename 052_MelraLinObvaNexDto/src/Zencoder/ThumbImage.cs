/*
 * One thumbnail image: URL, format, byte size and dimensions as a string.
 */
namespace MelraLin.ObvaNex.Dto.Zencoder
{
    public class ThumbImage
    {
        public string url { get; set; }

        public string format { get; set; }

        public int file_size_bytes { get; set; }

        public string dimensions { get; set; }
    }
}
