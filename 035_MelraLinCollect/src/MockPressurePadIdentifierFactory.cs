/*
 * Builds pressure-pad identifiers from a pad version, a layout and a number. For BrisaVo pads, the
 * balance-plate model is turned into firmware and product numbers by BalancePlateVersionDetector,
 * and BrisaVoFirmwareIdentifierParser then encodes them with the number into an id. A dual
 * combined version gets two such ids merged into one. T7 pads use the BodiTrak builder with the
 * zero-padded number and the layout's size, and other types get "pp" followed by the number.
 */
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.BrisaVo;
using MelraLin.Collect.Core.PressurePad.Versions;
using TelnoRen.Collect.HardwareVersions;
using PressurePadVersion = MelraLin.Collect.Core.PressurePad.Versions.PressurePadVersion;
using IPressurePadLayout = MelraLin.Collect.Core.PressurePad.IPressurePadLayout;

namespace MelraLin.Collect;

public static class MockPressurePadIdentifierFactory
{
    /// <summary>
    /// BrisaVo ids encode the firmware and product id of the balance-plate version, so
    /// BalancePlateVersionDetector can read the model back.
    /// </summary>
    public static PressurePadIdentifier CreateIdentifier(PressurePadVersion pressurePadVersion, IPressurePadLayout pressurePadLayout, int num = 0)
    {
        switch (pressurePadVersion.MeasurementDeviceType)
        {
            case PressurePadDeviceType.BrisaVo:
            {
                // The success flag is ignored. A BrisaVo version without IBrisaVoBalancePlate
                // yields Unknown, which encodes firmware 0 and product 0.
                TryGetBalancePlateVersion(pressurePadVersion, out var balancePlateVersionEnum);

                BalancePlateVersionDetector.GetFirmwareAndProductIdForVersion(balancePlateVersionEnum, out int firmware, out int productId);

                // The left and right pads take consecutive numbers, num and num + 1. Another pad
                // created with num + 1 would therefore repeat the right pad's number.
                if (pressurePadVersion is IDualCombinedPressurePadVersion)
                {
                    var sensorPadIdLeft = BrisaVoFirmwareIdentifierParser.IdFromDevice(
                        num,
                        firmware,
                        productId);

                    var sensorPadIdRight = BrisaVoFirmwareIdentifierParser.IdFromDevice(
                        num + 1,
                        firmware,
                        productId);

                    return BrisaVoFirmwareIdentifierParser.CreateCombinedIdentifier([sensorPadIdLeft, sensorPadIdRight]);
                }

                return BrisaVoFirmwareIdentifierParser.IdFromDevice(
                    num,
                    firmware,
                    productId);
            }

            case PressurePadDeviceType.T7:
                // Width and height are cast to int, which truncates the millimetres. For example,
                // 488.9 mm becomes 488.
                return PressurePadIdentifierBodiTrak.ToIdentifier(
                    $"{num:000000}",
                    pressurePadLayout.Rows,
                    pressurePadLayout.Columns,
                    (int)pressurePadLayout.TotalArea.X.Millimeters,
                    (int)pressurePadLayout.TotalArea.Y.Millimeters);

            default:
                return new PressurePadIdentifier("pp" + num.ToString(), pressurePadVersion.MeasurementDeviceType);
        }
    }
    
    private static bool TryGetBalancePlateVersion(PressurePadVersion pressurePadVersion, out BalancePlateVersionEnum balancePlateVersionEnum)
    {
        if (pressurePadVersion is IBrisaVoBalancePlate balancedVersion)
        {
            balancePlateVersionEnum = balancedVersion.BalancePlateVersion;
            return true;
        }

        balancePlateVersionEnum = BalancePlateVersionEnum.Unknown;
        return false;
    }

    public static PressurePadIdentifier Create(
        string? identifier = null,
        PressurePadDeviceType deviceType = PressurePadDeviceType.BrisaVo)
    {
        // The default id is a random number from 0 to 1999 followed by "-7.0", for example
        // "1234-7.0". Two calls can produce the same id.
        identifier ??= Random.Shared.Next(0, 2000) + "-7.0";

        return new PressurePadIdentifier(identifier, deviceType);
    }
}
