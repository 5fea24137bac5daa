/*
 * Disposable store of device setups: a live list, the current setup, add-or-replace, and remove or
 * select-current by setup Guid.
 */
using System.Reactive.Subjects;
using DynamicData;
using MelraLin.Utils.Extensions.ObservableSelect;
using MelraLin.Utils.Rx;

namespace TelnoRen.Model.Setup;

public interface IDeviceSetups : IDisposable
{
    IObservableList<DeviceSetup> All { get; }
    IObservablePropertyNotNull<DeviceSetup> Current { get; }
    void AddOrReplace(DeviceSetup setup);
    void Remove(Guid setupId);
    void SetCurrent(Guid setupId);
}
