/*
 * Tells a client where to upload a recording thumbnail, under which name and until when; its
 * single constructor requires all three values.
 */
using System;

namespace MelraLin.ObvaNex.Dto
{
    public class RecordingThumbnailUploadInfoDto
    {
        public RecordingThumbnailUploadInfoDto(
            string uploadUrl,
            string uploadName,
            DateTime expirationDateTime)
        {
            UploadUrl = uploadUrl;
            UploadName = uploadName;
            ExpirationDateTime = expirationDateTime;
        }

        public string UploadUrl { get; set; }
        public string UploadName { get; set; }
        public DateTime ExpirationDateTime { get; set; }
    }
}
