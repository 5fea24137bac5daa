/*
 * Camera settings detail levels, numbered 0 to 2 from Simple to Guru.
 */
namespace MelraLin.Collect.Core.Video;

public enum CameraHardwareSettingsLevel
{
    Simple = 0,
    Advanced = 1,
    Guru = 2
}
