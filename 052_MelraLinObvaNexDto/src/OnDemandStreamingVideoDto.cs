/*
 * Describes how to stream one video clip: the protocol, the streaming URL and a list of gears.
 */
using System.Collections.Generic;

namespace MelraLin.ObvaNex.Dto
{
    public class OnDemandStreamingVideoDto
    {
        public int VideoClipId { get; set; }
        public StreamingMediaProtocol StreamingMediaProtocol { get; set; }
        public string StreamingUrl { get; set; }
        public List<VideoStreamingGearDto> Gears { get; set; }

        public OnDemandStreamingVideoDto()
        {
        }

        /// <summary>
        /// Stores the gears list as passed, so a null list stays null and later changes by the
        /// caller show through.
        /// </summary>
        public OnDemandStreamingVideoDto(
            int videoClipId,
            StreamingMediaProtocol streamingMediaProtocol,
            string streamingUrl, List<VideoStreamingGearDto> gears)
        {
            VideoClipId = videoClipId;
            StreamingMediaProtocol = streamingMediaProtocol;
            StreamingUrl = streamingUrl;
            Gears = gears;
        }
    }
}
