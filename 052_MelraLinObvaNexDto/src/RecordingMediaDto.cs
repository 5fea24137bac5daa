/*
 * Lists a recording's video clip access entries and thumbnail images, with a precomputed clip
 * count.
 */
using System.Collections.Generic;

namespace MelraLin.ObvaNex.Dto
{
    public class RecordingMediaDto
    {
        public int RecordingId { get; set; }

        public int VideoClipCount { get; set; }

        public List<VideoClipAccessDto> VideoClips { get; set; }

        public List<ImageAccessDto> Thumbnails { get; set; }

        public RecordingMediaDto()
        {

        }

        public RecordingMediaDto(int recordingId, List<VideoClipAccessDto> videoClips, List<ImageAccessDto> thumbnails)
        {
            RecordingId = recordingId;
            VideoClips = videoClips;
            Thumbnails = thumbnails;

            if (VideoClips != null)
            {
                // Counted once at construction; for example, three clips give 3. A null list
                // leaves 0, and later changes to the list do not update the count.
                VideoClipCount = VideoClips.Count;
            }
        }
    }
}
