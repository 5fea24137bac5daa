/*
 * Writes a take's launch monitor measurements to launch-monitor.tsv in the given directory as a
 * header line plus one data row. Write returns early when the take has no launch monitor data.
 * Otherwise GetData flattens the device type, the launch data and two landing results into one
 * LaunchMonitorTsvData. The shared TsvWriter settings then format that row.
 */
using System.Threading;
using CsvHelper;
using CsvHelper.Configuration;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using TelnoRen.Model.ExportRawData.DataTypes;
using TelnoRen.Model.Interfaces.Entities.Wrappers;

namespace TelnoRen.Model.ExportRawData.FileWriters;

public static class LaunchMonitorTsv
{
    #region Methods

    public static async Task Write(FileSystemInfo directory, ITakeWithData take, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        // Checked before the file is opened, so a take without launch monitor data leaves no file
        // rather than an empty one.
        if (take.Entity.Data.LaunchMonitor == null) return;

        var data = GetData(take);
        var filePath = FileHelper.GetFilePath(directory, "launch-monitor.tsv");

        await using var file = File.CreateText(filePath);
        await using var csv = TsvWriter.Create(file);

        ct.ThrowIfCancellationRequested();

        // The header and the single row are written separately, and NextRecordAsync ends the
        // header line before the row starts.
        csv.WriteHeader<LaunchMonitorTsvData>();
        await csv.NextRecordAsync().ConfigureAwait(false);
        csv.WriteRecord(data);
    }

    #endregion Methods

    #region Private Methods

    /// <summary>
    /// Returns null only when LaunchMonitor is null, a case that Write has already excluded.
    /// </summary>
    private static TelnoRen.Model.ExportRawData.DataTypes.LaunchMonitorTsvData? GetData(ITakeWithData take)
    {
        var launchMonitor = take.Entity.Data.LaunchMonitor;

        if (launchMonitor == null) return null;

        var launchData = launchMonitor.StrokeData.LaunchData;
        var flatImpact = launchMonitor.StrokeData.LandingFlatImpact;
        var total = launchMonitor.StrokeData.LandingTotal;

        // Carry is taken twice, once from the flat-impact landing and once from the total landing.
        // The arguments must follow the order of the record's constructor parameters.
        return new TelnoRen.Model.ExportRawData.DataTypes.LaunchMonitorTsvData(
            launchMonitor.DeviceType.ToString(),
            launchData.ClubSpeed, launchData.BallSpeed, launchData.SmashFactor,
            launchData.BallHorizontalAngle, launchData.BallVerticalAngle,
            launchData.DynamicLoft, launchData.FaceAngle, launchData.SpinRate, launchData.SpinAxisHorizontal,
            launchData.SpinAxisVertical, launchData.ClubPath, launchData.AttackAngle,
            launchData.SwingPlaneHorizontal, launchData.SwingPlaneVertical, flatImpact.Time, flatImpact.Carry,
            flatImpact.Side, total.Carry);
    }

    #endregion Private Methods
}
