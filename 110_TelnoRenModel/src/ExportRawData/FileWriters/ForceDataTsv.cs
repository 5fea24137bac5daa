/*
 * Exports raw force-plate samples to one tab-separated file per plate. GetData turns each sample
 * into forces in newtons, moments in newton-metres and a computed centre of pressure in metres,
 * and Write names each file after the plate's device identifier.
 */
using CsvHelper;
using MelraLin.Collect.ForcePlate;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.ExportRawData.DataTypes;
using TelnoRen.Model.Interfaces.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using UnitsNet;

namespace TelnoRen.Model.ExportRawData.FileWriters;

public static class ForceDataTsv
{
    public static List<ForceFrameTsvData> GetData(IForcePlateView forceData) => 
        forceData.Data.Select(d =>
        {
            var cop = d.CalculateCOP(Length.Zero);
            return new ForceFrameTsvData(d.Time, d.Fx.Newtons, d.Fy.Newtons, d.Fz.Newtons, d.Mx.NewtonMeters,
                d.My.NewtonMeters, d.Mz.NewtonMeters, cop.X.Meters, cop.Y.Meters);
        }).ToList();

    public static async Task Write(FileSystemInfo directory, TakeAnalysis analysis, CancellationToken ct = default)
    {
        foreach (var force in analysis.DataView.ForceWithLayout)
        {
            ct.ThrowIfCancellationRequested();

            var frames = GetData(force);
            // Plates without samples produce no file.
            if (!frames.Any())
                continue;

            var deviceId = force.DeviceId.Identifier;

            var path = FileHelper.GetFilePath(directory,$"data-force-{deviceId}.tsv");
            // These are declared inside the loop, so each plate's writer and stream are disposed
            // before the next plate starts.
            await using var stream = File.CreateText(path);
            await using var csv = TsvWriter.Create(stream);
            await csv.WriteRecordsAsync(frames, ct).ConfigureAwait(false);
        }
    }
}
