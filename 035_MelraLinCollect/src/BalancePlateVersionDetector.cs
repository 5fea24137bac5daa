/*
 * Classifies a pressure pad as a balance-plate model and maps models back to firmware and product
 * numbers. DetectBalancePlateVersion rejects non-BrisaVo devices first, then tries the supplied
 * pad version against three cached versions, and only then falls back to the firmware and patch
 * parsed from the identifier. GetFirmwareAndProductIdForVersion goes the other way: each pair it
 * gives, such as firmware 6 with product 0 or firmware 7 with product 12, lands on the same model
 * in the detector's firmware and patch switch. AllowsDownload runs detection on the identifier
 * alone.
 */
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.BrisaVo;
using MelraLin.Collect.Core.PressurePad.Versions;
using TelnoRen.Collect.HardwareVersions;
using PressurePadVersion = MelraLin.Collect.Core.PressurePad.Versions.PressurePadVersion;

namespace MelraLin.Collect;

/// <summary>
/// Maps a pad identifier to a balance-plate model. Any device type other than BrisaVo is always
/// Unknown.
/// </summary>
public static class BalancePlateVersionDetector
{
    /// <summary>
    /// Kept as single shared instances, so each detection compares against them without allocating
    /// new version objects.
    /// </summary>
    private static readonly PressurePadVersion10_SensorEdge_BalancePlate3_986By505 _pressurePadVersionBp3 = new();
    private static readonly PressurePadVersion11_SensorEdge_BalancePlate3s _pressurePadVersionBp3s = new();
    private static readonly PressurePadVersion12_SensorEdge_BalancePlate3XL _pressurePadVersionBp3XL = new();
    
    public static BalancePlateVersionEnum DetectBalancePlateVersion(PressurePadIdentifier identifier, PressurePadVersion padVersion)
    {
        if (identifier.Type != PressurePadDeviceType.BrisaVo) return BalancePlateVersionEnum.Unknown;

        // A null padVersion skips all three checks and goes straight to parsing the identifier;
        // AllowsDownload relies on that.
        if (padVersion != null && padVersion.Equals(_pressurePadVersionBp3)) return BalancePlateVersionEnum.BP3;
        if (padVersion != null && padVersion.Equals(_pressurePadVersionBp3s)) return BalancePlateVersionEnum.BP3s;
        if (padVersion != null && padVersion.Equals(_pressurePadVersionBp3XL)) return BalancePlateVersionEnum.BP3XL;

        (int serial, double firmwareVersion, int firmwarePatch) = BrisaVoFirmwareIdentifierParser.ParseSerialAndFirmwareFromId(identifier);


        // The patch only matters once it is above zero. For example, firmware 6.5 with patch 0
        // gives Bp1, firmware 7.2 with patch -1 gives BP3, and firmware 7.0 with patch 2 falls
        // through to the inner switch and gives BP3XL. Patches 11, 16 and 19 all give Plx, and any
        // patch that is not listed gives Unknown.
        var balancePlateVersionEnum = firmwareVersion switch
        {
            < 7.0 when firmwarePatch <= 0 => BalancePlateVersionEnum.Bp1,
            >= 7.0 when firmwarePatch <= 0 => BalancePlateVersionEnum.BP3,
            _ => firmwarePatch switch
            {
                0 => BalancePlateVersionEnum.BP3,
                1 => BalancePlateVersionEnum.BP3s,
                2 => BalancePlateVersionEnum.BP3XL,
                6 => BalancePlateVersionEnum.Bp5,
                11 => BalancePlateVersionEnum.Plx,
                12 => BalancePlateVersionEnum.Plx38,
                16 => BalancePlateVersionEnum.Plx,
                19 => BalancePlateVersionEnum.Plx,
                _ => BalancePlateVersionEnum.Unknown
            }
        };
        
        return balancePlateVersionEnum;
    }

    /// <summary>
    /// Plx always encodes product 19, although 11 and 16 also decode to Plx. Any model not listed
    /// here, including one added to the enum later, throws ArgumentOutOfRangeException.
    /// </summary>
    public static void GetFirmwareAndProductIdForVersion(BalancePlateVersionEnum balancePlateVersionEnum, out int firmware, out int productId)
    {
        switch (balancePlateVersionEnum)
        {
            case BalancePlateVersionEnum.Unknown:
                firmware = 0;
                productId = 0;

                break;

            case BalancePlateVersionEnum.Bp1:
                productId = 0;
                firmware = 6;
                break;

            case BalancePlateVersionEnum.BP3:
                productId = 0;
                firmware = 7;
                break;

            case BalancePlateVersionEnum.BP3s:
                productId = 1;
                firmware = 7;
                break;

                case BalancePlateVersionEnum.BP3XL:
                    productId = 2;
                    firmware = 7;
                    break;

            case BalancePlateVersionEnum.Bp5:
                productId = 6;
                firmware = 7;
                break;

            case BalancePlateVersionEnum.Plx38:
                productId = 12;
                firmware = 7;
                break;

            case BalancePlateVersionEnum.Plx:
                productId = 19;
                firmware = 7;
                break;

            default:
                throw new ArgumentOutOfRangeException(nameof(balancePlateVersionEnum), balancePlateVersionEnum, null);
        }
    }

    public static bool AllowsDownload(PressurePadIdentifier identifier)
    {
        // Only Bp1 allows download. Plx and any other model reach the discard arm, which returns
        // false.
        return DetectBalancePlateVersion(identifier, null) switch
        {
            BalancePlateVersionEnum.Unknown => false,
            BalancePlateVersionEnum.Bp1 => true,
            BalancePlateVersionEnum.BP3 => false,
            BalancePlateVersionEnum.BP3s => false,
            BalancePlateVersionEnum.BP3XL => false,
            BalancePlateVersionEnum.Bp5 => false,
            BalancePlateVersionEnum.Plx38 => false,
            _ => false
        };
    }
}
