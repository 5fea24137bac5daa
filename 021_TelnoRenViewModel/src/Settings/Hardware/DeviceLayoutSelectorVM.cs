/*
 * Holds an immutable pairing of a sensor plate version, a display name and a layout device id for
 * a layout picker; ToString returns the name, so controls that render items as text show it.
 */
using MelraLin.Collect.Core.SensorPlate.Versions;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace TelnoRen.ViewModel.Settings.Hardware;

public sealed class DeviceLayoutSelectorVM : ReactiveObject, IDeviceLayoutSelectorVM
{
    public DeviceLayoutSelectorVM(ISensorPlateWithLayout version, string name, Guid layoutDeviceId)
    {
        this.Version = version;
        this.Name = name;
        this.LayoutDeviceId = layoutDeviceId;
    }

    public ISensorPlateWithLayout Version { get; }

    public Guid LayoutDeviceId { get; }

    public string Name { get; }

    public override string ToString() => this.Name;
}
