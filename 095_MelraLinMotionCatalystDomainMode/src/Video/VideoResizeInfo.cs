/*
 * Mutable video resize settings: a size type plus target width and height.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Video;

public class VideoResizeInfo
{
    public VideoResizeSizeTypeEnum VideoResizeSizeType { get; set; }

    public double ResizeWidth { get; set; }

    public double ResizeHeight { get; set; }
}
