/*
 * Writes the filtered pressure samples of a take analysis to a tab-separated file, with one record
 * per sample row. Samples from every pressure source in the data view are flattened lazily, so
 * they are read only while the records are written, after the file has been created. The header
 * comes from the PressureData type and is written before the records.
 */
using MelraLin.MotionCatalyst.DomainModel.Utils;

using TelnoRen.Model.Analysis;
using TelnoRen.Model.Export.RawData.DataTypes;

namespace TelnoRen.Model.Export.RawData.FileWriters;

public static class PressureDataTsv
{
    public static async Task Write(
        DirectoryInfo directory,
        TakeAnalysis analysis,
        string fileNamePrefix = "",
        CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        ArgumentNullException.ThrowIfNull(directory);
        ArgumentNullException.ThrowIfNull(analysis);

        var pressureData = analysis.DataView.PressureWithLayout
            .SelectMany(s => s.FilteredSamples)
            .SelectMany(s =>
            {
                var list = new List<PressureData>();
                // Each record gets the whole sample plus a row index, so a sample with 3 rows
                // yields 3 records that differ only in that index.
                for (var i = 0; i < s.Rows; i++)
                {
                    list.Add(new PressureData(
                        s.Rows,
                        s.Columns,
                        s.Time,
                        s.Unit,
                        s.Scale,
                        s.Data,
                        i));
                }

                return list;
            });

        var file = FileHelper.GetFilePath(directory, fileNamePrefix, "data-pressure.tsv");
        await using var stream = File.CreateText(file);
        await using var csv = TsvWriter.Create(stream);
        csv.WriteHeader<PressureData>();
        await csv.NextRecordAsync().ConfigureAwait(false);
        await csv.WriteRecordsAsync(pressureData, ct).ConfigureAwait(false);
    }
}
