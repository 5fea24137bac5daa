/*
 * Writes the latest centre-of-pressure distribution of an analysis to "cop-distribution.tsv", one
 * row per sample with its time, the left/right and heel/toe fractions, and each fraction's
 * complement. With no latest value or an empty distribution it returns without creating any file.
 * Rows come from a lazy Select and are built only as the writer enumerates them.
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

public static class CoPDistributionTsv
{
    public static async Task Write(DirectoryInfo directory, TakeAnalysis analysis,
        string fileNamePrefix = "", CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        ArgumentNullException.ThrowIfNull(directory);
        ArgumentNullException.ThrowIfNull(analysis);

        // If Latest() holds no value, ValueOrDefault gives null, which the null checks below treat
        // like an empty distribution.
        var copView = analysis.CenterOfPressure.CenterOfPressure.Latest().ValueOrDefault();

        var distribution = copView?.Distribution.Values;
        if (distribution == null || distribution.Count == 0)
        {
            return;
        }

        // For a left/right fraction of 0.3, the columns become 0.3 and 0.7; a missing distribution
        // gives null in both, because "1 - null" is null under lifted arithmetic.
        var data = distribution.Select(d =>
            new CoPDistributionTsvData(
                d.Time,
                d.LeftRightDistribution?.DecimalFractions,
                1 - d.LeftRightDistribution?.DecimalFractions,
                d.HeelToeDistribution?.DecimalFractions,
                1 - d.HeelToeDistribution?.DecimalFractions
            )
        );

        var path = FileHelper.GetFilePath(directory, fileNamePrefix, "cop-distribution.tsv");
        await using var writer = File.CreateText(path);
        await using var csv = TsvWriter.Create(writer);
        await csv.WriteRecordsAsync(data, ct).ConfigureAwait(false);
    }
}
