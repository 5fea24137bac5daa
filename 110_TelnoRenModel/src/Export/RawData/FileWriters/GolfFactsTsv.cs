/*
 * Writes a one-row golf summary TSV from the take's swing bookmarks and the peak Mz of the first
 * force plate in the layout view. The file is created before the plate check, so a take with no
 * such plate leaves an empty file behind.
 */
using CsvHelper;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using MelraLin.Utils.Types.Extensions;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.Export.RawData.DataTypes;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using UnitsNet;

namespace TelnoRen.Model.Export.RawData.FileWriters;

public static class GolfFactsTsv
{
    public static async Task Write(FileSystemInfo directory, BookmarkList bookmarks, string clubName, TakeAnalysis analysis, string fileNamePrefix = "", CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        var filePath = FileHelper.GetFilePath(directory, fileNamePrefix, "facts-golf.tsv");
        await using var stream = File.CreateText(filePath);

        await using var csv = TsvWriter.Create(stream);
        if (analysis.DataView.ForceWithLayout.Count < 1)
        {
            return;
        }

        var data = GetData(bookmarks, clubName, analysis);
        ct.ThrowIfCancellationRequested();

        // The header row is closed with NextRecordAsync so that the single data row starts on its
        // own line.
        csv.WriteHeader<GolfFactsTsvData>();
        await csv.NextRecordAsync()
            .ConfigureAwait(false);
        csv.WriteRecord(data);
    }

    private static GolfFactsTsvData GetData(
        BookmarkList bookmarks,
        string clubName,
        TakeAnalysis analysis
    )
    {
        // Only the first plate is used; MaxBy returns null when it has no frames, and the Mz
        // fields then fall back to -1.
        var maxMz = analysis.DataView.ForceWithLayout[0].Data.MaxBy(f => f.Mz);

        // A missing bookmark becomes -1 s. With start 1.0 s, top 2.0 s and impact 2.3 s: the
        // backswing is 1.0 s, the downswing is 0.3 s and the total is 1.3 s.
        var start = bookmarks
            .TryGetBookmarkFromTypeID(BookmarkPresets.Golf.GolfSwing3PointsPreset.StartOfTakeAway.TypeID)
            ?.Time ?? -1.s();
        var end = bookmarks
            .TryGetBookmarkFromTypeID(BookmarkPresets.Golf.GolfSwing3PointsPreset.Impact.TypeID)
            ?.Time ?? -1.s();
        var top = bookmarks
            .TryGetBookmarkFromTypeID(BookmarkPresets.Golf.GolfSwing3PointsPreset.TopOfSwing.TypeID)
            ?.Time ?? -1.s();
        var diff = end - top;
        var backswingDuration = top - start;

        var totalDuration = end - start;

        // With equal phases the ratio is forced to 1, which also avoids 0/0 when all three
        // bookmarks are missing (each -1 s); otherwise it is downswing over backswing, 0.3 in the
        // example.
        var tempoValue = (diff != backswingDuration) ? diff.TotalSeconds / backswingDuration.TotalSeconds : 1;
        var mzValue = maxMz?.Mz.Value ?? -1;
        // Seconds from impact to peak Mz, negative when the peak comes earlier; it is -1 only when
        // no peak frame exists.
        var impactTimestampValue = maxMz?.Time.TotalSeconds - end.TotalSeconds ?? -1;

        // The Tempo column gets the total duration in seconds and Rhythm gets the
        // downswing/backswing ratio.
        return new GolfFactsTsvData(
            StartOfTakeAway: start,
            TopOfBackSwing: top,
            Impact: end,
            Tempo: totalDuration.TotalSeconds,
            Rhythm: tempoValue,
            MaxRotationalForce: mzValue,
            MaxRotationalForceTiming: impactTimestampValue,
            ClubType: clubName
        );
    }
}
