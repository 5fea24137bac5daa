using UnitsNet;

namespace MelraLin.Video.Filtering.CV;

/// <param name="Pitch">The pitch of the camera relative to the board, in degrees.</param>
/// <param name="Yaw">The yaw of the camera relative to the board, in degrees.</param>
/// <param name="Roll">The roll of the camera relative to the board, in degrees.</param>
/// <param name="Distance">The distance from the board to the camera, in meters.</param>
public sealed record CalibrationFrameQuality(Angle Pitch, Angle Yaw, Angle Roll, Length Distance);
