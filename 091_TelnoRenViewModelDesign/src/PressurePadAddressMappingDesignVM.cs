using System.Collections.ObjectModel;
using TelnoRen.Model;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.Collect.HardwareVersions;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.PressurePad;
using TelnoRen.Installation.Info;

namespace TelnoRen.ViewModel.Design
{
    internal class PressurePadAddressMappingDesignVM : IPressurePadAddressMappingVM
    {

        /// <summary>
        /// Builds three sample pressure pads that share one identifier, settings and connectivity,
        /// backed by no hardware systems.
        /// </summary>
        public PressurePadAddressMappingDesignVM()
        {
            SchedulerProvider schedulers= new SchedulerProvider();

            DeviceConnectivityPressurePad connectivity = new DeviceConnectivityPressurePad(schedulers, new IHardwareSystemPressurePad[0]);

            var l = new ObservableCollection<IPressurePadDevice>();

            SettingsModel settings= new SettingsModel();
            // Device paths point under the temp directory, so previewing writes nothing into the
            // installed application's folders.
            IApplicationPaths paths = ApplicationPaths.FromTempDir();
            PressurePadIdentifier id = new PressurePadIdentifier("abc", PressurePadDeviceType.BalanceAdvBoard);
            for (int i = 0; i < 3; i++)
                l.Add(new PressurePadDevice(connectivity, settings.Hardware, paths, id, schedulers));

            PressurePadDevices = new ReadOnlyObservableCollection<IPressurePadDevice>(new ObservableCollection<IPressurePadDevice>(l));
        }

        public ReadOnlyObservableCollection<IPressurePadDevice> PressurePadDevices { get; }

        public string Name => "Pressure Pad address";
        public IPressurePadDevice SelectedDevice { get; set; }

        #region IDisposable Support


        /// <summary>
        /// Only the selected device is disposed; the local connectivity and the other listed pads
        /// are left as they are.
        /// </summary>
        public void Dispose()
        {
               SelectedDevice?.Dispose();
        }

        #endregion

    }
}
