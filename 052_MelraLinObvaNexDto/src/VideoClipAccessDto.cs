/*
 * Ways to reach one video clip: files to download and streams to play on demand.
 */
using System.Collections.Generic;
using MelraLin.ObvaNex.Dto.Enums;

namespace MelraLin.ObvaNex.Dto
{
	public class VideoClipAccessDto
	{
		public VideoClipAccessDto() {}

		/// <summary>
		/// Takes the id and both lists as given; OriginalFileName is not a parameter and stays null
		/// until set.
		/// </summary>
		public VideoClipAccessDto(int videoClipId, List<DownloadableVideoDto> downloadableVideos, List<OnDemandStreamingVideoDto> onDemandStreamingVideos)
		{
			this.VideoClipId = videoClipId;
			this.DownloadableVideos = downloadableVideos;
			this.OnDemandStreamingVideos = onDemandStreamingVideos;
		}

		public int VideoClipId { get; set; }

		public List<DownloadableVideoDto> DownloadableVideos { get; set; }

		public List<OnDemandStreamingVideoDto> OnDemandStreamingVideos { get; set; }

		public string OriginalFileName { get; set; }
	}
}
