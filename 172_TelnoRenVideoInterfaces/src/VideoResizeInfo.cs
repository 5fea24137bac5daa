/*
 * Holds a resize mode with width and height values for video.
 */
namespace TelnoRen.Video.Interfaces
{
	public class VideoResizeInfo
	{
		public VideoResizeSizeTypeEnum VideoResizeSizeType { get; set; }
		public double ResizeWidth { get; set; }
		public double ResizeHeight { get; set; }
	}
}
