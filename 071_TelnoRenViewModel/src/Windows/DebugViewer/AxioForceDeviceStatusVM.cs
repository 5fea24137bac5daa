/*
 * Immutable snapshot of one device's diagnostic record, converted once into display values; it
 * does not update, so the debug view builds new instances on each refresh.
 */
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using MelraLin.Collect.Core.ForcePlate;

namespace TelnoRen.ViewModel.Windows.DebugViewer;

public sealed class AxioForceDeviceStatusVM : ReactiveObject, IAxioForceDeviceStatusVM
{
    public AxioForceDeviceStatusVM(AxioForceDeviceDiagnosticInfo info)
    {
        DeviceName = info.DeviceName;
        FirmwareVersion = info.FirmwareVersion ?? "N/A";
        IsNtpSynced = info.IsNtpSynced;
        // A missing value shows N/A; for example, 2.5 ms is shown as "2.500 ms".
        NtpOffset = info.NtpOffset.HasValue ? $"{info.NtpOffset.Value.TotalMilliseconds:F3} ms" : "N/A";
        NtpRtt = info.NtpRtt.HasValue ? $"{info.NtpRtt.Value.TotalMilliseconds:F3} ms" : "N/A";
        TimestampSource = info.TimestampSource;
    }

    public string DeviceName { get; }

    public string FirmwareVersion { get; }

    public bool IsNtpSynced { get; }

    public string NtpOffset { get; }

    public string NtpRtt { get; }

    public string TimestampSource { get; }
}
