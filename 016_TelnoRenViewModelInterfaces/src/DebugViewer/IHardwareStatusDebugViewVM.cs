/*
 * Exposes the per-device status view models of the hardware debug panel as a read-only observable
 * collection.
 */
using DynamicData;
using System;
using System.Collections.ObjectModel;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer;

public interface IHardwareStatusDebugViewVM : IDisposable
{
    ReadOnlyObservableCollection<IDeviceStatusDebugViewVM> DevicesStatusDebugVMs { get; }
}
