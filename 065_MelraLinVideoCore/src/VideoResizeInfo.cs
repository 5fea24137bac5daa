/*
 * Target size for resizing video, interpreted according to the size type.
 */
namespace MelraLin.Video.Core
{
	public class VideoResizeInfo
	{
		public VideoResizeSizeTypeEnum VideoResizeSizeType { get; set; }
		public double ResizeWidth { get; set; }
		public double ResizeHeight { get; set; }
	}
}
