/*
 * Response for a created recording, giving its server id, the client's local id, a thumbnail
 * upload URL and upload details for each video clip. Both value constructors mark the recording as
 * created and pending publication. The empty constructor leaves PublicationStatus at its enum
 * default.
 */
using System.Collections.Generic;

namespace MelraLin.ObvaNex.Dto
{
    public class PostRecordingSuccessDto
    {
        public PostRecordingSuccessDto()
        { 

        }

        /// <summary>
        /// Chains to the five-argument constructor with null thumbnail upload info, so
        /// RecordingThumbnailUploadInfos is null on this path.
        /// </summary>
        public PostRecordingSuccessDto(int recordingId,
            int recordingLocalId,
            string thumbnailUploadApiUrl,
            List<VideoClipUploadInfoDto> videoClipUploadInfos)
            : this(recordingId,
                   recordingLocalId,
                   thumbnailUploadApiUrl,
                   videoClipUploadInfos,
                   null)
        {

        }

        public PostRecordingSuccessDto(int recordingId,
            int recordingLocalId,
            string thumbnailUploadApiUrl,
            List<VideoClipUploadInfoDto> videoClipUploadInfos,
            RecordingThumbnailUploadInfoDto recordingThumbnailUploadInfos)
        {
            // The clip list is stored as given, not copied.
            VideoClipUploadInfos = videoClipUploadInfos;
            RecordingId = recordingId;
            RecordingLocalId = recordingLocalId;
            ThumbnailUploadApiUrl = thumbnailUploadApiUrl;
            PublicationStatus = PublicationStatus.CreatedAndPendingPublication;
            RecordingThumbnailUploadInfos = recordingThumbnailUploadInfos;
        }

        public PublicationStatus PublicationStatus { get; set; }
        public int RecordingId { get; set; }
        public int RecordingLocalId { get; set; }
        public string ThumbnailUploadApiUrl { get; set; }
        public List<VideoClipUploadInfoDto> VideoClipUploadInfos { get; set; }
        public RecordingThumbnailUploadInfoDto RecordingThumbnailUploadInfos { get; set; }
    }
}
