/*
 * Sets the upload status of the data file named by DataFileId.
 */
using MelraLin.ObvaNex.Dto.Enums;

namespace MelraLin.ObvaNex.Dto
{
    public class UpdateDataFileDto
    {
        public UploadStatus UploadStatus { get; set; }

        public int DataFileId { get; set; }
    }
}
