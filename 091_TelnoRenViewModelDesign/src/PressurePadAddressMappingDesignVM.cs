/*
 * Supplies a design-time pressure pad address mapping view model and exposes its sample pads
 * through a read-only collection. The connectivity model, settings and paths are only locals in
 * the constructor and no field keeps them. Dispose releases the selected pad alone.
 */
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
        /// backed by an empty connectivity model.
        /// </summary>
        public PressurePadAddressMappingDesignVM()
        {
            // The empty collection expression gives the connectivity model no devices to start
            // from.
            var connectivity = new PressureDeviceConnectivityModel([]);

            var l = new ObservableCollection<IPressurePadDevice>();

            MotionCatalyst.Settings.SettingsModel settings= new MotionCatalyst.Settings.SettingsModel();
            // Paths come from ApplicationPaths.FromTempDir and are handed to each sample pad.
            IApplicationPaths paths = ApplicationPaths.FromTempDir();
            PressurePadIdentifier id = new PressurePadIdentifier("abc", PressurePadDeviceType.MotionAnalysisBoard);
            for (int i = 0; i < 3; i++)
                l.Add(new PressurePadDevice(id, connectivity, settings.Hardware, paths));

            // The list is copied before wrapping, so later changes to l are not seen through
            // PressurePadDevices.
            PressurePadDevices = new ReadOnlyObservableCollection<IPressurePadDevice>(new ObservableCollection<IPressurePadDevice>(l));
        }

        public ReadOnlyObservableCollection<IPressurePadDevice> PressurePadDevices { get; }

        /// <summary>
        /// Fixed display name for this mapping page.
        /// </summary>
        public string Name => "Pressure Pad address";
        public IPressurePadDevice SelectedDevice { get; set; }

        #region IDisposable Support


        public void Dispose()
        {
               // Does nothing when no pad is selected; the other sample pads and the connectivity
               // model are not disposed here.
               SelectedDevice?.Dispose();
        }

        #endregion

    }
}
