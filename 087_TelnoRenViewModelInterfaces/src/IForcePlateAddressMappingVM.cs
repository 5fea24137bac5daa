/*
 * Describes a disposable, named view model that exposes a read-only observable list of force plate
 * devices and a settable selected device.
 */
using System;
using System.Collections.ObjectModel;
using DynamicData;
using MelraLin.Collect.Core.ForcePlate;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IForcePlateAddressMappingVM : IDisposable
    {
        string Name { get; }

        IForcePlateDevice SelectedDevice { get; set; }

        ReadOnlyObservableCollection<IForcePlateDevice> ForcePlateDevices { get; }
    }
}
