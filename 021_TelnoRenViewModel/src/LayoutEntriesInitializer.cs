/*
 * Builds the plate-layout entry view models for a sensor plate version from a saved device layout,
 * or from the factory layout when none is passed. A saved layout whose devices all have a zero
 * anchor first gets anchor and orientation copied from the factory device with the same
 * LayoutDeviceId, and an empty origin filled in; settings are saved if anything was copied. One
 * entry is then made per pressure pad and force plate setting, each taking its identifier from a
 * matching connected device when one exists. Each force plate and pressure pad pair with equal
 * bounds is merged into a composite entry whose context menu assigns a connected device to either
 * part.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Utils.Extensions;
using MelraLin.WpfFramework.VM;
using MoreLinq;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Model.ProgramSettings.Program;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.ContextMenu;
using UnitsNet;

namespace TelnoRen.ViewModel
{
    public static class LayoutEntriesInitializer
    {
        /// <summary>
        /// The settings argument is only used to save the device layout after a geometry refresh,
        /// so a call that needs no refresh never touches it.
        /// </summary>
        public static IPlateLayoutEntryVM[] MakeEntries(ISensorPlateVersion sensorPlateVersion,
                                                        DeviceLayoutSetting layoutToUse,
                                                        ISettingsModel settings,
                                                        IReadOnlyCollection<IPressurePadDevice> pressurePadDevices,
                                                        IReadOnlyCollection<IForcePlateDevice> forcePlateDevices,
                                                        IDeviceLayoutModel deviceLayoutModel)
        {
            // Only deviceLayoutModel is checked up front; the other arguments are dereferenced
            // later.
            if (deviceLayoutModel == null) { throw new ArgumentNullException(nameof(deviceLayoutModel)); }

            // The factory layout is built even when a saved layout is given, because it supplies
            // the geometry for the refresh below.
            var factoryLayout = DeviceLayoutSettingFactory.Create(sensorPlateVersion);

            if (layoutToUse == null) // No settings exist for the desired layout, Use the ones defined at the factory level
            {
                layoutToUse = factoryLayout;
            }
            else // Update anchor and orientation from latest data at factory level
            {
                // isChanged starts true if any device already has a non-zero anchor, and then the
                // whole refresh is skipped. For example, a force plate at zero plus a pad with a
                // non-zero anchor leaves both untouched and saves nothing.
                var isChanged = layoutToUse.ForcePlates.Exists(fp => fp.Anchor != Length2d.Zero) ||
                                layoutToUse.PressurePads.Exists(pp => pp.Anchor != Length2d.Zero);

                if (!isChanged) // assume if first device is setup then all of them must be - needed for conversion to geometry within a session
                {
                    var allFactoryDevices = factoryLayout.ForcePlates.Concat<DeviceSettings>(factoryLayout.PressurePads).ToArray();

                    foreach (var devSettings in layoutToUse.ForcePlates.Concat<DeviceSettings>(layoutToUse.PressurePads))
                    {
                        // Devices are matched to factory ones only by LayoutDeviceId; with no
                        // match factoryDevice is null and the device keeps its own geometry.
                        var factoryDevice = allFactoryDevices.FirstOrDefault(s => s.LayoutDeviceId == devSettings.LayoutDeviceId);
                        var isDeviceChanged = InitializeGeometryFromFactory(devSettings, factoryDevice);
                        // Any single matched device is enough to trigger the save below.
                        isChanged |= isDeviceChanged;
                    }

                    // An empty origin is replaced by the factory origin and also counts as a
                    // change.
                    if (layoutToUse.PlateLayoutOrigin == Guid.Empty)
                    {
                        layoutToUse.PlateLayoutOrigin = factoryLayout.PlateLayoutOrigin;
                        isChanged = true;
                    }

                    // Reached only when every anchor was zero, so a save happens only if some
                    // device matched a factory device or the origin was filled.
                    if (isChanged) { settings.DeviceLayout.Save(); }
                }
            }

            //get the PlateLayoutEntryVM items instantiated with the loaded DeviceLayoutSetting settings
            return MakeLayoutEntries(sensorPlateVersion, layoutToUse, pressurePadDevices, forcePlateDevices, deviceLayoutModel);

        }

        /// <summary>
        /// Pressure pad entries are built before the plate version is checked, so an unknown
        /// version still builds them before throwing.
        /// </summary>
        private static IPlateLayoutEntryVM[] MakeLayoutEntries(ISensorPlateVersion sensorPlateVersion,
                                                               DeviceLayoutSetting layoutSettings,
                                                               IReadOnlyCollection<IPressurePadDevice> pressurePadDevices,
                                                               IReadOnlyCollection<IForcePlateDevice> forcePlateDevices,
                                                               IDeviceLayoutModel deviceLayoutModel)
        {
            BaseballSensorPlate plate;
            // Both plate instances exist so sensorPlateVersion can be compared against them with
            // Equals.
            var baseballOriginalPlateWithoutPressure = new SensorPlateVersion18_Baseball();
            // Every pressure pad entry gets this with-pressure plate, whatever version was passed
            // in.
            var baseballPlateWithPressure = new SensorPlateVersion15_BaseballWithPressure(); // HACK - need to handle devices without pressure

            var pressurePads = layoutSettings.PressurePads.Select(setting =>
                                                                  {
                                                                      // The first connected pad for which
                                                                      // setting.Equals(device.Identifier) holds supplies
                                                                      // the identifier; otherwise the identifier stored in
                                                                      // the setting is used.
                                                                      var identifier = pressurePadDevices.
                                                                          FirstOrDefault(device => setting.Equals(device.Identifier))?.
                                                                          Identifier ?? setting.Identifier;

                                                                      // Throws only when neither a connected device nor
                                                                      // the setting provides an identifier.
                                                                      if (identifier == null) { throw new ArgumentNullException(nameof(layoutSettings), "All identifiers for the Pressure Pad is null"); }

                                                                      return new PlateLayoutPressurePadEntryVM(identifier, setting.LayoutDeviceId,
                                                                                                               setting, baseballPlateWithPressure, pressurePadDevices, deviceLayoutModel);
                                                                  }).ToList();

            // The plate for force plate entries must equal one of the two known versions; any
            // other version throws with the version attached.
            if (sensorPlateVersion.Equals(baseballOriginalPlateWithoutPressure))
            {
                plate = baseballOriginalPlateWithoutPressure;
            }
            else if (sensorPlateVersion.Equals(baseballPlateWithPressure))
            {
                plate = baseballPlateWithPressure;
            }
            else { throw new InvalidOperationException("Cannot find matching sensor plate").AddVar(() => sensorPlateVersion); }

            // Same identifier resolution as for pressure pads, but against connected force plates
            // and using the plate chosen above.
            var forcePlates = layoutSettings.ForcePlates.Select(setting =>
                                                                {
                                                                    var identifier = forcePlateDevices.
                                                                        FirstOrDefault(device => setting.Equals(device.Identifier))?.
                                                                        Identifier ?? setting.Identifier;

                                                                    if (identifier == null) { throw new ArgumentNullException(nameof(layoutSettings), "All identifiers for the force plate is null"); }

                                                                    return new PlateLayoutForcePlateEntryVM(identifier, setting.LayoutDeviceId, setting, plate, forcePlateDevices, deviceLayoutModel);
                                                                }).ToList();

            // Find composite entries

            var compositeEntries = new List<IPlateLayoutEntryVM>();
            // Both loops walk ToArray snapshots, so removing matched entries from the lists inside
            // the loop does not disturb the iteration.
            foreach (var fp in forcePlates.ToArray())
            {
                foreach (var pp in pressurePads.ToArray())
                {
                    // Pairing rests only on Bounds.Equals; each matching pair leaves the plain
                    // lists and becomes one composite.
                    if (fp.Bounds.Equals(pp.Bounds))
                    {
                        forcePlates.Remove(fp);
                        pressurePads.Remove(pp);

                        var composite = new PlateLayoutCompositeEntryVM("Pressure Pad + Force Plate", pp, fp, pressurePadDevices, forcePlateDevices, deviceLayoutModel);
                        compositeEntries.Add(composite);
                    }
                }
            }

            // Result order is unpaired force plates, then unpaired pressure pads, then composites.
            return forcePlates.OfType<IPlateLayoutEntryVM>().Concat(pressurePads).Concat(compositeEntries).ToArray();
        }

        /// <summary>
        /// Copies anchor and orientation from the factory device and returns true; with a null
        /// factory device it returns false and leaves the setting as it is.
        /// </summary>
        private static bool InitializeGeometryFromFactory(DeviceSettings deviceSetting, DeviceSettings factoryDeviceSetting)
        {
            if (factoryDeviceSetting!=null)
            {
                deviceSetting.Anchor=factoryDeviceSetting.Anchor;
                deviceSetting.Orientation =factoryDeviceSetting.Orientation;
                return true;
                    }
            return false;
        }
    }
    /// <summary>
    /// A merged pressure pad plus force plate entry that occupies the pad's bounds and carries one
    /// layout id from each part.
    /// </summary>
    public class PlateLayoutCompositeEntryVM : PlateLayoutEntryVM
    {
        public override ReadOnlyObservableCollection<TelnoRen.ViewModel.Interfaces.ContextMenu.DelegatedMenuItem> ContextMenuItems { get; }

        public override string IdentifierText { get; }

        /// <summary>
        /// The base receives the pad's first layout id, then the force plate's, so index order is
        /// pad before force.
        /// </summary>
        public PlateLayoutCompositeEntryVM(string label,
                                           PlateLayoutPressurePadEntryVM pressure,
                                           PlateLayoutForcePlateEntryVM force,
                                           IReadOnlyCollection<IPressurePadDevice> pressurePadDevices,
                                           IReadOnlyCollection<IForcePlateDevice> forcePlateDevices,
                                           IDeviceLayoutModel deviceLayoutModel)
            : base(label, pressure.Bounds, new[] { pressure.LayoutDeviceIds[0], force.LayoutDeviceIds[0] })
        {

            if (pressurePadDevices == null) { throw new ArgumentNullException(nameof(pressurePadDevices)); }
            if (forcePlateDevices == null) { throw new ArgumentNullException(nameof(forcePlateDevices)); }
            if (deviceLayoutModel == null) { throw new ArgumentNullException(nameof(deviceLayoutModel)); }

            // Both parts must share the same bounds, because the composite takes only the pad's
            // bounds.
            if (!pressure.Bounds.Equals(force.Bounds))
            {
                throw new InvalidOperationException("Cannot merge entries with different bounds")
                    .AddVar(() => pressure.Bounds)
                    .AddVar(() => force.Bounds);
            }

            // The composite is highlighted when either part is.
            IsHighlighted = pressure.IsHighlighted || force.IsHighlighted;

            // Each part must carry exactly one layout id, since the menu commands below always use
            // index 0.
            if (pressure.LayoutDeviceIds.Length != 1 || force.LayoutDeviceIds.Length != 1)
            {
                throw new InvalidOperationException("Expecting one LayoutDeviceIds");
            }

            // IdentifierText shows two lines: the force plate identifier first, then the pressure
            // pad identifier.
            var builder = new[] { $"ForcePlate: {force.Identifier}", $"PressurePad: {pressure.Identifier}" };
            IdentifierText = string.Join(Environment.NewLine, builder);

            var forcePlateMenu = new TelnoRen.ViewModel.Interfaces.ContextMenu.DelegatedMenuItem("Force Plates");
            // With no connected force plates, a single placeholder item without a command is shown
            // instead.
            if (!forcePlateDevices.Any()) { forcePlateMenu.Children.Add(new TelnoRen.ViewModel.Interfaces.ContextMenu.DelegatedMenuItem("No force plates connected")); }
            foreach (var forcePlateDevice in forcePlateDevices)
            {
                // Choosing a device assigns it to the force plate's layout id through
                // deviceLayoutModel; the item is selected and checked only when it equals the
                // part's current identifier, so a null identifier marks none.
                forcePlateMenu.Children.Add(new TelnoRen.ViewModel.Interfaces.ContextMenu.DelegatedMenuItem(forcePlateDevice.Identifier.Identifier)
                {
                    Command = new DelegateCommand(() => deviceLayoutModel.SetLayoutIdDevice(force.LayoutDeviceIds[0], forcePlateDevice.Identifier)),
                    IsSelected = force.Identifier?.Equals(forcePlateDevice.Identifier) == true,
                    IsChecked = force.Identifier?.Equals(forcePlateDevice.Identifier) == true
                });
            }

            // Built the same way as the force plate menu, but assigning connected pads to the
            // pressure pad's layout id.
            var presurePadMenu = new TelnoRen.ViewModel.Interfaces.ContextMenu.DelegatedMenuItem("Pressure Pads");

            if (!pressurePadDevices.Any()) { presurePadMenu.Children.Add(new TelnoRen.ViewModel.Interfaces.ContextMenu.DelegatedMenuItem("No pressure pads connected")); }

            foreach (var pressurePadDevice in pressurePadDevices)
            {
                presurePadMenu.Children.Add(new TelnoRen.ViewModel.Interfaces.ContextMenu.DelegatedMenuItem(pressurePadDevice.Identifier.Identifier)
                {
                    Command = new DelegateCommand(() => deviceLayoutModel.SetLayoutIdDevice(pressure.LayoutDeviceIds[0], pressurePadDevice.Identifier)),
                    IsSelected = pressure.Identifier?.Equals(pressurePadDevice.Identifier) == true,
                    IsChecked = pressure.Identifier?.Equals(pressurePadDevice.Identifier) == true
                });
            }

            // The menu is a header item with no command followed by the force plate and pressure
            // pad submenus.
            var collection = new ObservableCollection<TelnoRen.ViewModel.Interfaces.ContextMenu.DelegatedMenuItem>
                {
                    new TelnoRen.ViewModel.Interfaces.ContextMenu.DelegatedMenuItem("Select layout devices"),
                    forcePlateMenu,
                    presurePadMenu
                };

            ContextMenuItems = new ReadOnlyObservableCollection<TelnoRen.ViewModel.Interfaces.ContextMenu.DelegatedMenuItem>(collection);
        }
    };
}
