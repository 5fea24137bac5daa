/*
 * Describes one downloadable encoding of a video clip, with frame size, codecs, container, byte
 * size, permissions and an optional expiry. The full constructor sets every property, while the
 * empty one leaves all of them at their defaults.
 */
using MelraLin.ObvaNex.Dto.Enums;
using System;

namespace MelraLin.ObvaNex.Dto
{
    public class DownloadableVideoDto
    {
        public int VideoClipId { get; set; }
        public string DownloadUrl { get; set; }
        public int FrameWidth { get; set; }
        public int FrameHeight { get; set; }
        public VideoCodec VideoCodec { get; set; }
        public AudioCodec AudioCodec { get; set; }
        public MediaContainer MediaContainer { get; set; }
        /// <summary>
        /// Nullable, yet the full constructor takes a non-nullable DateTime, so only objects built
        /// empty or set afterwards can carry null here.
        /// </summary>
        public DateTime? ExpirationDateTime { get; set; }
        public AccessPermissions Permissions { get; set; }
        /// <summary>
        /// This is a long, so sizes beyond the int range of about 2 GB still fit.
        /// </summary>
        public long FileSizeBytes { get; set; }

        public DownloadableVideoDto()
        {
        }

        public DownloadableVideoDto(
            int videoClipId,
            string downloadUrl,
            int frameWidth,
            int frameHeight,
            VideoCodec videoCodec,
            AudioCodec audioCodec,
            MediaContainer mediaContainer,
            DateTime expirationDateTime,
            AccessPermissions permissions,
            long fileSizeBytes)
        {
            VideoClipId = videoClipId;
            DownloadUrl = downloadUrl;
            FrameWidth = frameWidth;
            FrameHeight = frameHeight;
            VideoCodec = videoCodec;
            AudioCodec = audioCodec;
            MediaContainer = mediaContainer;
            ExpirationDateTime = expirationDateTime;
            Permissions = permissions;
            FileSizeBytes = fileSizeBytes;
        }
    }
}
