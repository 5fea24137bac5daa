/*
 * Debug camera toggle and count; a new instance is disabled with two cameras.
 */
namespace MotionCatalyst.Settings.Program;

public sealed class DebugCamerasSettings
{
    public DebugCamerasSettings()
    {
        NumCameras = 2;
    }

    public int NumCameras { get; set; }
    public bool IsEnabled { get; set; }
}
