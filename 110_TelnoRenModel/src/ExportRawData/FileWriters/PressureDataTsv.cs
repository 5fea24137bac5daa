/*
 * Exports every filtered sample of every pressure layout to data-pressure.tsv, turning each sample
 * into one record per sample row. The LINQ pipeline is lazy, so samples are expanded only as
 * WriteRecordsAsync enumerates them. The token is checked up front and is also passed to that
 * call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CsvHelper;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.ExportRawData.DataTypes;

namespace TelnoRen.Model.ExportRawData.FileWriters;

public static class PressureDataTsv
{
    #region Methods

    public static async Task Write(DirectoryInfo directory, TakeAnalysis analysis, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        ArgumentNullException.ThrowIfNull(directory, nameof(directory));
        ArgumentNullException.ThrowIfNull(analysis, nameof(analysis));

        var pressureData = analysis.DataView.PressureWithLayout
            .SelectMany(s => s.FilteredSamples)
            .SelectMany(s =>
            {
                List<PressureData> pressure = new List<PressureData>();
                for (var i = 0; i < s.Rows; i++)
                {
                    // Every record carries the whole sample plus its row index i. A sample with 3
                    // rows therefore yields 3 records with the same Time and Data and i = 0, 1 and
                    // 2.
                    pressure.Add(new PressureData(s.Rows, s.Columns, s.Time, s.Unit, s.Scale, s.Data, i));
                }

                return pressure;
            });

        var filePath = FileHelper.GetFilePath(directory, "data-pressure.tsv");

        await using var file = File.CreateText(filePath);
        await using var csv = TsvWriter.Create(file);

        // The header comes from the PressureData type and must be ended with NextRecordAsync
        // before the records follow.
        csv.WriteHeader<PressureData>();
        await csv.NextRecordAsync().ConfigureAwait(false);
        await csv.WriteRecordsAsync(pressureData, ct).ConfigureAwait(false);
    }

    #endregion Methods
}
