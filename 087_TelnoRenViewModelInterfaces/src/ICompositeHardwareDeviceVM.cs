/*
 * Extends the hardware device contract with a read-only list of layout entries. Two overloads
 * report whether a given force plate or pressure pad identifier belongs to the device.
 */
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using System;
using System.Collections.ObjectModel;
using TelnoRen.Model;
using TelnoRen.Model.Interfaces.Settings;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface ICompositeHardwareDeviceVM : IHardwareDeviceVM, IDisposable
    {
        ReadOnlyObservableCollection<IPlateLayoutEntryVM> LayoutEntries { get; }
        bool CheckHasDevice(ForcePlateIdentifier id);
        bool CheckHasDevice(PressurePadIdentifier id);
    }
}
