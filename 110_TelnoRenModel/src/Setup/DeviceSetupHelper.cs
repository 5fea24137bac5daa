/*
 * Builds a device setup from a sensor plate version and a layout. For each plate kind the version
 * supports, every matching layout entry becomes one info carrying that shared version, zero
 * rotation and the layout's name; a kind the version lacks yields an empty list even if the layout
 * lists such devices.
 */
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MotionCatalyst.Settings.Program;
using UnitsNet;
namespace TelnoRen.Model.Setup;
internal static class DeviceSetupHelper
{
    public static DeviceSetup FromSensorPlateVersion(ISensorPlateVersion version, DeviceLayoutSetting deviceLayout)
    {
        var forcePlates = new List<ForcePlateInfo>();
        var pressurePads = new List<PressurePadInfo>();

        // Each info gets a fresh random Id because none is passed, so two calls with the same
        // layout give infos with different Ids, though they still compare equal.
        if (version.ForcePlate != null)
        {
            foreach (var fp in deviceLayout.ForcePlates)
            {
                forcePlates.Add(
                    new ForcePlateInfo(
                        fp,
                        fp.Address,
                        version.ForcePlate,
                        fp.CenterPosition,
                        fp.Anchor,
                        Angle.Zero,
                        fp.Orientation,
                        deviceLayout.Name,
                        layoutDeviceId: fp.LayoutDeviceId
                    )
                );
            }
        }

        if (version.PressurePad != null)
        {
            foreach (var pp in deviceLayout.PressurePads)
            {
                // As for force plates, the layout's center position is carried over.
                pressurePads.Add(
                    new PressurePadInfo(
                        pp,
                        pp.Address,
                        version.PressurePad,
                        pp.CenterPosition,
                        pp.Anchor,
                        Angle.Zero,
                        pp.Orientation,
                        deviceLayout.Name,
                        layoutDeviceId: pp.LayoutDeviceId
                    )
                );
            }
        }

        // The setup id is always Guid.Empty here, so two setups built by this method share one id
        // and adding both through DeviceSetups.AddOrReplace keeps only the later one.
        return new DeviceSetup(
            Guid.Empty,
            deviceLayout,
            new System.Collections.ObjectModel.ReadOnlyCollection<ForcePlateInfo>(forcePlates),
            new System.Collections.ObjectModel.ReadOnlyCollection<PressurePadInfo>(pressurePads)
        );
    }
}
