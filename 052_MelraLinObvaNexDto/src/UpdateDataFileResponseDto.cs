/*
 * Reports the upload status of one data file.
 */
using MelraLin.ObvaNex.Dto.Enums;

namespace MelraLin.ObvaNex.Dto
{
    public class UpdateDataFileResponseDto
    {
        public UploadStatus UploadStatus { get; set; }
    }
}
