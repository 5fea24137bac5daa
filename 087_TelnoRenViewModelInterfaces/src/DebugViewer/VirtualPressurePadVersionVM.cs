/*
 * Wraps a pressure-pad version for a debug list; its label is fixed at construction as the device
 * name, " v" and the version, and ToString returns it.
 */
using MelraLin.Collect.Core.PressurePad.Versions;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer;

public sealed class VirtualPressurePadVersionVM
{
    public VirtualPressurePadVersionVM(PressurePadVersion version)
    {
        Version     = version;
        DisplayName = $"{version.MeasurementDeviceName} v{version.Version}";
    }

    public PressurePadVersion Version     { get; }
    public string             DisplayName { get; }
    public override string    ToString()  => DisplayName;
}
