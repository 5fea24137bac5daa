/*
 * Describes a disposable, named view model that exposes a read-only observable list of pressure
 * pad devices and a settable selected device.
 */
using System.Collections.ObjectModel;
using MelraLin.Collect.Core.PressurePad;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IPressurePadAddressMappingVM : System.IDisposable
    {
        string Name { get; }

        IPressurePadDevice SelectedDevice { get; set; }
        
        ReadOnlyObservableCollection<IPressurePadDevice> PressurePadDevices { get; }
    }
}
