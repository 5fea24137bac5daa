/*
 * Writes the X component of centre-of-pressure speed, in metres per second, for each analysed
 * frame of the latest result to a tab-separated file.
 */
using System.Threading;
using CsvHelper;
using DynamicData.Kernel;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.ExportRawData.DataTypes;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using MelraLin.Utils.Extensions;

namespace TelnoRen.Model.ExportRawData.FileWriters;

public static class CoPVelocityTsv
{
    public static async Task Write(DirectoryInfo directory, TakeAnalysis analysis, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        ArgumentNullException.ThrowIfNull(directory);
        ArgumentNullException.ThrowIfNull(analysis);

        var data = analysis.CenterOfPressure.CenterOfPressure.Latest().ValueOrDefault()?.DistributionAnalysis;
        // Without a result or frames the method returns before creating the file.
        if (data is null || data.Count == 0)
            return;

        // The projection is deferred and is enumerated only by WriteRecordsAsync, which also
        // observes the cancellation token.
        var frames = data.Select(d => new CoPVelocityTsvData()
        {
            Time = d.Time,
            VelocityXAxix = d.SpeedVector.X.MetersPerSecond
        });

        var path = FileHelper.GetFilePath(directory,"cop-velocity.tsv");

        await using var stream = File.CreateText(path);
        await using var csv = TsvWriter.Create(stream);
        await csv.WriteRecordsAsync(frames, ct).ConfigureAwait(false);
    }
}
