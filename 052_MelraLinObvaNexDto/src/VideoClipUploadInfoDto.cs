using System;

namespace MelraLin.ObvaNex.Dto
{
    /// <summary>
    /// Answer to a request for an upload link for one clip.
    /// </summary>
    public class VideoClipUploadInfoDto
    {
        public VideoClipUploadInfoDto() { }

        /// <summary>
        /// Pairs the server id with the client LocalId so the caller can match the reply to its own
        /// clip.
        /// </summary>
        public VideoClipUploadInfoDto(int videoClipId, int localId, string uploadUrl, DateTime uploadUrlExpiration)
        {
            this.VideoClipLocalId = localId;
            this.VideoClipId = videoClipId;
            this.UploadUrl = uploadUrl;
            this.ExpirationDateTime = uploadUrlExpiration;
        }

        // The id of the recordingvideoclip being sought upload URL for.
        public int VideoClipId { get; set; }

        // The local id of the recordingvideoclip being sought upload URL for.
        public int VideoClipLocalId { get; set; }

        // The target URL where the file will be uploaded to.
        public string UploadUrl { get; set; }

        /// <summary>
        /// The upload link stops working after this time, so a new one must be requested once it
        /// has passed.
        /// </summary>
        public DateTime ExpirationDateTime { get; set; }
    }
}
