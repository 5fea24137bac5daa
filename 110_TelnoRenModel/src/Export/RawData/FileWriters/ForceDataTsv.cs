/*
 * Writes a take's force-plate frames as TSV files, one for each plate in the layout view that has
 * frames, plus one for the combined force when it exists. Write walks the plates in order, and
 * GetData turns each frame into a row of plain numbers: forces in newtons, moments in
 * newton-meters, and centre of pressure in meters. GetFileNameSuffix makes the plate identifier
 * usable as part of the file name.
 */
using System.Buffers;
using CsvHelper;
using CsvHelper.Configuration;
using MelraLin.Collect.ForcePlate;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.Export.RawData.DataTypes;
using TelnoRen.Model.Interfaces.Analysis;
using UnitsNet;

namespace TelnoRen.Model.Export.RawData.FileWriters;

public static class ForceDataTsv
{
    public static string GetFileNameSuffix(string plateIdentifier)
    {
        // string.Create fills a buffer of exactly the identifier's length in place, one output
        // char per input char, so "A\tB" becomes "A_B" and the length stays the same.
        return string.Create(
            plateIdentifier.Length,
            plateIdentifier,
            delegate(Span<char> span, string identifier)
            {
                for (var i = 0; i < identifier.Length; i++)
                {
                    var c = identifier[i];
                    if (c is >= ' ' and <= '~') // Keep printable ascii only
                    {
                        span[i] = c;
                    }
                    else
                    {
                        span[i] = '_';
                    }
                }
            }
        );
    }

    public static List<ForceFrameTsvData> GetData(IForcePlateViewBase forceData)
    {
        // CalculateCOP runs twice per frame with a zero length argument; when it returns null,
        // CopX and CopY become NaN rather than being dropped, so every frame still yields a row.
        return forceData.Data.Select(
                d => new ForceFrameTsvData(
                    Time: d.Time,
                    Fx: d.Fx.Newtons,
                    Fy: d.Fy.Newtons,
                    Fz: d.Fz.Newtons,
                    Mx: d.Mx.NewtonMeters,
                    My: d.My.NewtonMeters,
                    Mz: d.Mz.NewtonMeters,
                    CopX: d.CalculateCOP(Length.Zero)?.X.Meters ?? double.NaN,
                    CopY: d.CalculateCOP(Length.Zero)?.Y.Meters ?? double.NaN
                )
            )
            .ToList();
    }

    public static async Task Write(
        FileSystemInfo directory,
        TakeAnalysis analysis,
        string fileNamePrefix = "",
        CancellationToken ct = default
    )
    {
        foreach (var forcePlate in analysis.DataView.ForceWithLayout)
        {
            ct.ThrowIfCancellationRequested();
            var data = GetData(forcePlate);
            // A plate with no frames gets no file at all.
            if (data.Count == 0)
            {
                continue;
            }

            var platePortion = GetFileNameSuffix(forcePlate.DeviceId.Identifier);
            var filePath = FileHelper.GetFilePath(directory, fileNamePrefix, "data-force-", platePortion, ".tsv");
            // The writer is declared after the stream, so it is disposed first and flushes its
            // rows into the stream before the stream closes.
            await using var stream = File.CreateText(filePath);

            await using var csv = TsvWriter.Create(stream);
            await csv.WriteRecordsAsync(data, ct)
                .ConfigureAwait(false);
        }

        // The combined file has no empty-data check, so it is written even when the combined view
        // has no frames.
        if (analysis.DataView.CombinedForce is not null)
        {
            ct.ThrowIfCancellationRequested();
            var data = GetData(analysis.DataView.CombinedForce);
            var filePath = FileHelper.GetFilePath(directory, fileNamePrefix, "data-force-combined", ".tsv");
            await using var stream = File.CreateText(filePath);

            await using var csv = TsvWriter.Create(stream);
            await csv.WriteRecordsAsync(data, ct)
                .ConfigureAwait(false);
        }
    }
}
