/*
 * Writes a take's launch monitor readings as a TSV file with a header row and one data row. Takes
 * without launch monitor data produce no file. GetData flattens the launch, flat-impact landing
 * and total landing groups into one record, leaving a field null when its group is missing.
 */
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using TelnoRen.Model.Export.RawData.DataTypes;
using TelnoRen.Model.Interfaces.Wrappers;

namespace TelnoRen.Model.Export.RawData.FileWriters;

public static class LaunchMonitorTsv
{
    /// <summary>
    /// Writes launch monitor data to a launch-monitor.tsv file in the specified directory.
    /// Only writes data if launch monitor data exists on the take.
    /// </summary>
    public static async Task Write( FileSystemInfo directory, ITakeWithData take, string fileNamePrefix = "", CancellationToken ct = default )
    {
        ct.ThrowIfCancellationRequested();

        var launchMonitor = take.Entity.Data.LaunchMonitor;
        // Returning here means no file is created, rather than an empty one.
        if( launchMonitor == null )
            return;

        var launchMonitorTsvData = GetData( take );

        var filePath = FileHelper.GetFilePath( directory, fileNamePrefix, "launch-monitor.tsv" );
        await using var file = File.CreateText( filePath );

        await using var csv = TsvWriter.Create( file );

        ct.ThrowIfCancellationRequested();

        // The header comes from the record type's members, and NextRecordAsync ends the header
        // line before the data row is written.
        csv.WriteHeader<LaunchMonitorTsvData>( );
        await csv.NextRecordAsync().ConfigureAwait(false);
        csv.WriteRecord( launchMonitorTsvData );
    }

    private static LaunchMonitorTsvData GetData( ITakeWithData take )
    {
        var launchMonitor = take.Entity.Data.LaunchMonitor;
        if( launchMonitor?.StrokeData == null )
            return null;

        // Each group may be null on its own; the ?. accesses below turn a missing group into null
        // fields instead of throwing.
        var launchData = launchMonitor.StrokeData.LaunchData;
        var landingFlatImpact = launchMonitor.StrokeData.LandingFlatImpact;
        var landingTotal = launchMonitor.StrokeData.LandingTotal;

        return new LaunchMonitorTsvData
        (
            launchMonitor.DeviceType.ToString(),
            launchData?.ClubSpeed,
            launchData?.BallSpeed,
            launchData?.SmashFactor,
            launchData?.BallHorizontalAngle,
            launchData?.BallVerticalAngle,
            launchData?.DynamicLoft,
            launchData?.FaceAngle,
            launchData?.SpinRate,
            launchData?.SpinAxisHorizontal,
            launchData?.SpinAxisVertical,
            launchData?.ClubPath,
            launchData?.AttackAngle,
            launchData?.SwingPlaneHorizontal,
            launchData?.SwingPlaneVertical,
            landingFlatImpact?.Time,
            landingFlatImpact?.Carry,
            landingFlatImpact?.Side,
            landingTotal?.Carry
        );
    }
}
