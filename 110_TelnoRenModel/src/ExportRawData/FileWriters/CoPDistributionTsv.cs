/*
 * Writes the per-frame left/right and heel/toe weight split from the latest centre-of-pressure
 * result to a tab-separated file, one record per frame.
 */
using System.Threading;
using CsvHelper;
using DynamicData.Kernel;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.ExportRawData.DataTypes;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using MelraLin.Utils.Extensions;

namespace TelnoRen.Model.ExportRawData.FileWriters;

public static class CoPDistributionTsv
{
    public static async Task Write(DirectoryInfo directory, TakeAnalysis analysis, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        ArgumentNullException.ThrowIfNull(directory);
        ArgumentNullException.ThrowIfNull(analysis);

        var data = analysis.CenterOfPressure.CenterOfPressure.Latest().ValueOrDefault()?.Distribution;
        // With no result or no frames the method returns before the file is created, so no file is
        // written.
        if (data is null || data.Count == 0)
            return;

        // Each opposite share is the complement of the stored fraction; for example, a left/right
        // fraction of 0.6 gives 0.4 for the other side.
        var frames = data.Select(d => new CoPDistributionTsvData(
            d.Time,
            d.LeftRightDistribution.DecimalFractions,
            1.0 - d.LeftRightDistribution.DecimalFractions,
            d.HeelToeDistribution.DecimalFractions,
            1.0 - d.HeelToeDistribution.DecimalFractions));

        var path = FileHelper.GetFilePath(directory,"cop-distribution.tsv");

        await using var stream = File.CreateText(path);
        await using var csv = TsvWriter.Create(stream);
        await csv.WriteRecordsAsync(frames, ct).ConfigureAwait(false);
    }
}
