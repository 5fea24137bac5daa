namespace MelraLin.Video.Core;

/// <summary>
/// Overlay of detected ARUCO markers and calibration points onto an output video.
/// </summary>
public sealed record VideoDetectArucoFilter(bool DrawCalibrationPoints = false, bool DrawCalibrationIds = false, bool DrawMarkers = false, bool DrawMarkerIds = false, bool DrawCoverage = false, bool DrawExtraInfo = false);
