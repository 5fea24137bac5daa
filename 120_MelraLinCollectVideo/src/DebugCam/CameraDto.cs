/*
 * Immutable name and serial-number pair describing one simulated debug camera.
 */
namespace MelraLin.Collect.Video.DebugCam;
public sealed record CameraDto(string Name, string SerialNumber);
