/*
 * Read-only device status for display; sync offset, round-trip time and timestamp source arrive as
 * preformatted strings.
 */
namespace TelnoRen.ViewModel.Interfaces.DebugViewer;

public interface IAxioForceDeviceStatusVM
{
    string DeviceName { get; }
    string FirmwareVersion { get; }
    bool IsNtpSynced { get; }
    string NtpOffset { get; }
    string NtpRtt { get; }
    string TimestampSource { get; }
}
