/*
 * Turns a sensor plate version into a plate layout. Versions with several plates are routed by
 * plate count: two plates with a dual version give a front/back layout, three give a triple
 * layout, and any other count throws. Other versions get a single layout built from the plate's
 * total area.
 */
using MelraLin.Collect.Core.ForcePlate.Layout;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using UnitsNet;

namespace TelnoRen.Model.Hardware.ForcePlate;

public class ForcePlateLayoutFactory
{
    public static IForcePlateLayout Create(ISensorPlateVersion sensorPlateVersion, Length? customGap = null, Length? lateralGap = null)
    {
        // Checked before the multi-plate branch, so multi-plate versions also need a non-null
        // ForcePlate.
        if (sensorPlateVersion.ForcePlate == null)
            throw new ArgumentException("Force plate can't be null when creating force plate layout")
                .AddData(sensorPlateVersion);

        if (sensorPlateVersion is IMultiForceSensorPlateVersion multiForcePlateVersion)
        {
            var numForcePlates = multiForcePlateVersion.ForcePlates.Count;

            switch (numForcePlates)
            {
                // A two-plate version that is not a dual version falls through to the default case
                // and throws.
                case 2 when sensorPlateVersion is IDualForceSensorPlateVersion dualForceSensorPlateVersion:
                    return CreateDualForcePlateLayout(dualForceSensorPlateVersion, customGap);

                case 3:
                    return CreateTripleForcePlateLayout(multiForcePlateVersion, lateralGap ?? Length.Zero);

                default:
                    throw new NotSupportedException($"Force plate layout for {numForcePlates} plates is not yet supported")
                        .AddData(sensorPlateVersion);
            }
        }

        // Only customGap is warned about; a lateralGap passed for a single plate is dropped
        // without a log.
        if (customGap.HasValue)
            Log.Model.Warn(
                $"Cannot create single force plate layout with gap {customGap} for version {sensorPlateVersion}. Ignoring gap...");
        return CreateSingleForcePlateLayout(sensorPlateVersion);
    }

    private static SingleForcePlateLayout CreateSingleForcePlateLayout(ISensorPlateVersion sensorPlateVersion)
    {
        // The null-forgiving operator holds because Create has already rejected a null ForcePlate.
        return new SingleForcePlateLayout(sensorPlateVersion.ForcePlate!.TotalArea);
    }

    private static TripleForcePlateLayout CreateTripleForcePlateLayout(
        IMultiForceSensorPlateVersion multiForcePlateVersion,
        Length lateralGap)
    {
        var plates = multiForcePlateVersion.ForcePlates;
        // The first three plates are taken in list order.
        return new TripleForcePlateLayout(plates[0].Size.Size, plates[1].Size.Size, plates[2].Size.Size, Length.Zero, lateralGap);
    }

    private static DualForcePlateLayout CreateDualForcePlateLayout(
        IDualForceSensorPlateVersion dualForceSensorPlateVersion,
        Length? customGap)
    {
        customGap ??= Length.Zero;
        // The gap is the version's internal gap plus the custom gap, e.g. 10 mm internal and 5 mm
        // custom give 15 mm; with no custom gap it is the internal gap alone.
        return new DualForcePlateLayout(
            dualForceSensorPlateVersion.FrontForcePlateSize.Size,
            dualForceSensorPlateVersion.BackForcePlateSize.Size,
            dualForceSensorPlateVersion.InternalGap + customGap);
    }
}
