/*
 * Stores a take's data-visuals calibration as a JSON snapshot in a history row and reads a take's
 * history back in time order.
 */
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PlateDetector;
using MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals;
using Newtonsoft.Json;

namespace TelnoRen.Model.Entities.DataVisuals;

public static class DataVisualsCalibrationHistoryExtensions
{
    public static void AddNewDataVisualsCalibrationHistory(this IScDbContext context, long takeId,
        DataVisualsCalibrationHistoryDto historyDto)
    {
        var take = context.Takes.FirstOrDefault(f => f.Id == takeId);
        // An unknown take id adds nothing and reports nothing.
        if (take is null) return;

        // Null properties are left out of the stored JSON, so readers must treat missing fields as
        // null.
        var jsonSerializerSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
        var calibrationJson = JsonConvert.SerializeObject(historyDto, jsonSerializerSettings);

        // CreatedAt uses local time, which is also the sort key the reader below uses, oldest
        // first.
        var historyItem = new DataVisualsCalibrationHistory
        {
            Take = take,
            Calibration = calibrationJson,
            CreatedAt = DateTime.Now
        };
        
        context.DataVisualsCalibrationHistories.AddAndSaveChanges(historyItem);
    }

    public static IEnumerable<DataVisualsCalibrationHistory> GetDataVisualsCalibrationHistoriesForTake(this IScDbContext context, int takeId)
    {
        var results = context.DataVisualsCalibrationHistories.Where(h => h.Take.Id == takeId)
            .OrderBy(h => h.CreatedAt).ToList();
        return results;
    }
}
