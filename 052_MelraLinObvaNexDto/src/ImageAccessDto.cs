/*
 * Gives the URL and pixel size of one image, with its byte size.
 */
namespace MelraLin.ObvaNex.Dto
{
    public class ImageAccessDto
    {
        public ImageAccessDto()
        {
        }

        public ImageAccessDto(string url, int width, int height,int fileSizeBytes)
        {
            Url = url;
            Width = width;
            Height = height;
            FileSizeBytes = fileSizeBytes;
        }

        public string Url { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        /// <summary>
        /// This is an int, so it holds at most 2,147,483,647 bytes.
        /// </summary>
        public int FileSizeBytes { get; set; }
    }
}
