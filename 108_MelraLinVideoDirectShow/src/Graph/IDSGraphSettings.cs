/*
 * Properties that turn on DirectShow graph debugging (log output and its directory, ROT and
 * verbose flags), plus a DV delay and an optional screen-capture profile override.
 */
namespace MelraLin.Video.DirectShow.Graph
{
    public interface IDSGraphSettings
    {
        bool DebugDirectshowGraphLogging { get; set; }
        DirectoryInfo DebugDirectshowGraphLoggingDirectory { get; set; }
        bool DebugDirectshowGraphROT { get; set; }
        bool DebugDirectshowVerboseIC { get; set; }

       

        TimeSpan DVDelay { get; set; }

        string? OverrideScreenCaptureWmEncProfile { get; set; }
    }
}
