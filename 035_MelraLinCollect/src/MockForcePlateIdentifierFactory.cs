/*
 * Builds force-plate identifiers. CreateIdentifier derives a repeatable id from a version and an
 * index; Torbetro plates go through the Torbetro identifier builder with a fixed model name and
 * the version's total area. Create wraps a given id, or a random one when none is given.
 */
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.Utils.Extensions;
using TelnoRen.Collect.HardwareVersions;

namespace MelraLin.Collect;

public static class MockForcePlateIdentifierFactory
{
    /// <summary>
    /// Torbetro ids zero-pad i to six digits, e.g. 42 becomes "000042". Other types use "fp42".
    /// </summary>
    public static ForcePlateIdentifier CreateIdentifier(IForcePlateVersion fpVersion, int i = 0)
    {
        if (fpVersion.MeasurementDeviceType == ForcePlateDeviceType.Torbetro)
        {
            return ForcePlateIdentifierTorbetro.ToIdentifier(
                $"{i:000000}",
                "unknownmodel",
                fpVersion.TotalArea);
        }

        return new ForcePlateIdentifier("fp" + i.ToString(), fpVersion.MeasurementDeviceType);
    }

    public static ForcePlateIdentifier Create(
        string? identifier = null,
        ForcePlateDeviceType deviceType = ForcePlateDeviceType.Torbetro)
    {
        // Without an id, four random alphanumeric characters from the shared Random are used, so
        // two calls can produce the same id.
        identifier ??= RandomExtensions.GetRandomAlphaNumChars(Random.Shared, 4);

        return new ForcePlateIdentifier(identifier, deviceType);
    }
}
