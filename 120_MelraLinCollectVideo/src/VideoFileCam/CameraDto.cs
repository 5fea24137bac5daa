/*
 * Holds a file camera's display name and serial number, used as its identifier.
 */
namespace MelraLin.Collect.Video.VideoFileCam;

public sealed record CameraDto(
  string Name,
  string SerialNumber);
