/*
 * Plain toggles for marker detection and for the overlays it draws; with no constructor, every one
 * starts false.
 */
namespace MelraLin.Collect.Core.Video;

public class VideoDetectArucoFilterSettings
{
    public bool Enabled { get; set; }

    public bool DrawMarkers { get; set; }

    public bool DrawMarkerIds { get; set; }

    public bool DrawCalibrationPoints { get; set; }

    public bool DrawCalibrationIds { get; set; }

    public bool DrawCoverage { get; set; }

    public bool DrawExtraInfo { get; set; }
}
