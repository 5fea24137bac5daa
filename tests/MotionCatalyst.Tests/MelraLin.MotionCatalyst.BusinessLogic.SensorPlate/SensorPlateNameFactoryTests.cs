using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.BusinessLogic.SensorPlate;
using MelraLin.MotionCatalyst.DomainModel;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Model.Interfaces;
using Xunit;

namespace MotionCatalyst.Tests.SensorPlate
{
    // The name shown for a found sensor plate: versioned pads by their known Balance Plate version, other kinds by kind.
    public class SensorPlateNameFactoryTests
    {
        /// <summary>
        /// The identifier does not affect the name. Only the device kind and version do.
        /// </summary>
        private static readonly PressurePadIdentifier Pad = new("A.7", PressurePadDeviceType.T7);

        /// <summary>
        /// There is no hardware and no data device, so only the plate device decides the name.
        /// </summary>
        private static string NameOf(ISensorPlateDevice device) =>
            SensorPlateNameFactory.Generate(new SensorPlateDeviceWithHardwareDevices(device, null, Array.Empty<IDataDeviceModel>()));

        [Fact]
        public void A_versioned_pad_is_named_by_its_balance_plate_version()
        {
            // Compared by version number, so fresh version objects match.
            Assert.Equal("Balance Plate 3", NameOf(new SensorPlateDevicePressurePadWithVersion(Pad, new SensorPlateVersion13_BalancePlate3())));
            Assert.Equal("Balance Plate 2", NameOf(new SensorPlateDevicePressurePadWithVersion(Pad, new SensorPlateVersion06_BalancePlate2())));
        }

        [Fact]
        public void A_versioned_pad_of_another_version_has_no_name()
        {
            // A BodiTrak version is not a Balance Plate, so no name is found.
            var device = new SensorPlateDevicePressurePadWithVersion(Pad, new SensorPlateVersion09_BodiTrak16x25());

            Assert.Throws<NotFoundException>(() => NameOf(device));
        }

        [Fact]
        public void Other_devices_are_named_by_kind_or_by_their_plate_version()
        {
            var version = new SensorPlateVersion09_BodiTrak16x25();
            // The multi-plate is named by its version's Name, even with no pads or force plates.
            var multiPlate = new SensorPlateDeviceMultiPlate(version, Array.Empty<SensorPlateDevicePressurePad>(), Array.Empty<SensorPlateDeviceForcePlate>());

            Assert.Equal("Pressure pad", NameOf(new SensorPlateDevicePressurePad(Pad)));
            Assert.Equal("Force Plate", NameOf(new SensorPlateDeviceForcePlate(new ForcePlateIdentifier("FP-1", ForcePlateDeviceType.NI9237))));
            Assert.Equal(version.Name, NameOf(multiPlate));
        }
    }
}
