/*
 * Immutable description of one device setup: an id, its layout, and the force plates and pressure
 * pads placed in it; missing plate or pad lists become empty, never null.
 */
using MotionCatalyst.Settings.Program;

namespace TelnoRen.Model.Setup;

public sealed class DeviceSetup
{
    public DeviceSetup(Guid id, DeviceLayoutSetting deviceLayout, IReadOnlyCollection<ForcePlateInfo>? forcePlates = null, IReadOnlyCollection<PressurePadInfo>? pressurePads = null)
    {
        Id = id;
        DeviceLayout = deviceLayout;
        ForcePlates = forcePlates ?? [];
        PressurePads = pressurePads ?? [];
    }

    public IReadOnlyCollection<ForcePlateInfo> ForcePlates { get; }
    public IReadOnlyCollection<PressurePadInfo> PressurePads { get; }

    public Guid Id { get; }
    public DeviceLayoutSetting DeviceLayout { get; }
}
