/*
 * Pairs a registered data file's id and name with its upload URL.
 */
namespace MelraLin.ObvaNex.Dto
{
    public class CreatedDataFileDto
    {
        public string UploadUrl { get; set; }
        public int DataFileId { get; set; }
        public string OriginalFileName { get; set; }
    }
}
