/*
 * One stroke record with writable raw and parsed text and the ClubDetected DateTime.
 */
namespace TelnoRen.ViewModel.Interfaces.DebugViewer;

public interface ILaunchMonitorDebugDataVM
{
    string RawData { get; set; }
    string ParsedData { get; set; }
    
    DateTime ClubDetected { get; set; }
}
