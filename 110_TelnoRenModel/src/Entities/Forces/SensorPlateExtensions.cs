/*
 * Sets the gap value on a take's sensor plate row and creates the row when none exists. A null gap
 * is stored as null.
 */
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.DomainModel.Entities.Forces;

namespace TelnoRen.Model.Entities.Forces;

public static class SensorPlateExtensions
{
    public static void UpdateSensorPlateGap(this IScDbContext context, int takeId, double? gap)
    {
        var sensorPlateData = context.SensorPlateData.FirstOrDefault(f => f.HardwareData.Take.Id == takeId);
        if (sensorPlateData is null)
        {
            sensorPlateData = new SensorPlateData();
            // The new row's hardware-data key is set to the take id.
            sensorPlateData.HardwareDataId = takeId;
        }
        sensorPlateData.Gap = gap;
        context.SensorPlateData.UpsertAndSaveChanges(sensorPlateData);
    }
}
