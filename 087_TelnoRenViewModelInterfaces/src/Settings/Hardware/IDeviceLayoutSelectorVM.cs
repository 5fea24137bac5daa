/*
 * A reactive object for one selectable device layout, with a get-only version, layout device id
 * and name.
 */
using MelraLin.Collect.Core.SensorPlate.Versions;
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Linq;

namespace TelnoRen.ViewModel.Interfaces.Settings.Hardware
{
    public interface IDeviceLayoutSelectorVM : IReactiveObject
    {
        ISensorPlateWithLayout Version { get; }

        Guid LayoutDeviceId { get; }

        string Name { get; }
    }
}
