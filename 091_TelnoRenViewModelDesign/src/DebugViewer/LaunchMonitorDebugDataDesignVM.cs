/*
 * Plain holder for one launch monitor stroke record, with its raw and parsed text and a detection
 * time.
 */
using TelnoRen.ViewModel.Interfaces.DebugViewer;

namespace TelnoRen.ViewModel.Design.DebugViewer;

public sealed class LaunchMonitorDebugDataDesignVM : ILaunchMonitorDebugDataVM
{
    public string RawData { get; set; }
    public string ParsedData { get; set; }
    public DateTime ClubDetected { get; set; }
}
