/*
 * Writes the X-axis velocity of each entry in the latest centre-of-pressure analysis to
 * "cop-velocity.tsv", one row per entry with its time and speed in metres per second. Without a
 * latest value or with an empty list, no file is created. Null entries and entries lacking a speed
 * vector are skipped, so the file is still created even when every entry is filtered out.
 */
using CsvHelper;
using DynamicData.Kernel;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using MelraLin.Utils.Extensions;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.Export.RawData.DataTypes;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace TelnoRen.Model.Export.RawData.FileWriters;

public static class CoPVelocityTsv
{
    public static async Task Write(DirectoryInfo directory, TakeAnalysis analysis,
        string fileNamePrefix = "", CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        ArgumentNullException.ThrowIfNull(directory);
        ArgumentNullException.ThrowIfNull(analysis);

        var copView = analysis.CenterOfPressure.CenterOfPressure.Latest().ValueOrDefault();

        var analysisList = copView?.DistributionAnalysis;
        if (analysisList == null || analysisList.Count == 0)
        {
            return;
        }

        // The Where filter ensures SpeedVector has a value, so the "!" and ".Value" in Select
        // cannot throw.
        var data = analysisList
            .Where(v => v is not null && v.SpeedVector.HasValue)
            .Select(d => new CoPVelocityTsvData
            {
                Time = d.Time,
                VelocityXAxix = d.SpeedVector!.Value.X.MetersPerSecond
            });

        var path = FileHelper.GetFilePath(directory, fileNamePrefix, "cop-velocity.tsv");
        await using var writer = File.CreateText(path);
        await using var csv = TsvWriter.Create(writer);
        await csv.WriteRecordsAsync(data, ct).ConfigureAwait(false);
    }
}
