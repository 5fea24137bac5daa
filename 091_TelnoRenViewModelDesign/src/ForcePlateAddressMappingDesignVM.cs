/*
 * Builds a design-time force plate address mapping view model that holds three sample devices.
 * They sit on a connectivity object that has no hardware systems. The connectivity is kept in a
 * field so Dispose can release it together with the selected device.
 */
using System;
using System.Collections.ObjectModel;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.ForcePlate;
using TelnoRen.Model;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.Collect.HardwareVersions;


namespace TelnoRen.ViewModel.Design
{
    public class ForcePlateAddressMappingDesignVM : IForcePlateAddressMappingVM
    {
        private readonly IDeviceConnectivityForcePlate _connectivity;

        public ForcePlateAddressMappingDesignVM()
        {
            SchedulerProvider schedulers= new SchedulerProvider();
            // An empty hardware system array gives the devices no real plates to reach.
            _connectivity = new DeviceConnectivityForcePlate(schedulers, Array.Empty<IHardwareSystemForcePlate>());

            SettingsModel settings= new SettingsModel();
            // All three sample devices share this identifier, the same hardware settings, the
            // connectivity and the scheduler provider.
            ForcePlateIdentifier id = new ForcePlateIdentifier("abc", ForcePlateDeviceType.Hid);
            var l = new ObservableCollection<IForcePlateDevice>();
            for (int i = 0; i < 3; i++)
                l.Add(new ForcePlateDevice(id, settings.Hardware, _connectivity, schedulers));

            // The list is copied into a new collection before wrapping, so the read-only view sits
            // over the copy, not over l.
            ForcePlateDevices = new ReadOnlyObservableCollection<IForcePlateDevice>(new ObservableCollection<IForcePlateDevice>(l));
        }

        public ReadOnlyObservableCollection<IForcePlateDevice> ForcePlateDevices { get; }

        public string Name => "Force Plate address";
        public IForcePlateDevice SelectedDevice { get; set; }


        #region IDisposable Support

        public void Dispose()
        {

            // Disposes the selected device, if any, then the connectivity; the unselected sample
            // devices are left as they are.
            SelectedDevice?.Dispose();
           _connectivity.Dispose();
        }

        #endregion

    }
}
