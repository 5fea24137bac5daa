/*
 * Writes a header row and one record of golf swing timing facts. GetData reads three swing
 * bookmarks and derives the total duration and the downswing-to-backswing ratio. It takes the
 * sample with the largest Mz on the first force plate as the impact sample.
 */
using System.Threading;
using CsvHelper;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using MelraLin.Utils.Types.Extensions;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.ExportRawData.DataTypes;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using UnitsNet;

namespace TelnoRen.Model.ExportRawData.FileWriters;

public static class GolfFactsTsv
{
    public static async Task Write(FileSystemInfo directory, BookmarkList bookmarks, string clubName, TakeAnalysis analysis, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        var path = FileHelper.GetFilePath(directory, "facts-golf.tsv");
        await using var stream = File.CreateText(path);
        await using var csv = TsvWriter.Create(stream);

        // With no force plate the method returns after the file has been created, leaving the file
        // empty.
        if (analysis.DataView.ForceWithLayout.Count < 1)
            return;

        var data = GetData(bookmarks, clubName, analysis);
        ct.ThrowIfCancellationRequested();
        csv.WriteHeader<GolfFactsTsvData>();
        await csv.NextRecordAsync().ConfigureAwait(false);
        csv.WriteRecord(data);
    }

    private static GolfFactsTsvData GetData(BookmarkList bookmarks, string clubName, TakeAnalysis analysis)
    {
        var impactSample = analysis.DataView.ForceWithLayout[0].Data.MaxBy(f => f.Mz);

        // A missing bookmark falls back to minus one second.
        var startOfTakeAway = bookmarks.TryGetBookmarkFromTypeID(BookmarkPresets.GolfSwing.Preset3Point.StartOfTakeAway.TypeID)?.Time ??
                              -TimeSpan.FromSeconds(1);

        var topOfSwing = bookmarks.TryGetBookmarkFromTypeID(BookmarkPresets.GolfSwing.Preset3Point.TopOfSwing.TypeID)?.Time ??
                              -TimeSpan.FromSeconds(1);

        var impact = bookmarks.TryGetBookmarkFromTypeID(BookmarkPresets.GolfSwing.Preset3Point.Impact.TypeID)?.Time ??
                              -TimeSpan.FromSeconds(1);

        var tempo = impact - topOfSwing;

        var duration = topOfSwing - startOfTakeAway;
        var totalDuration = impact - startOfTakeAway;

        // The ratio is downswing over backswing: take-away at 0 s, top at 0.9 s and impact at 1.2
        // s give 0.3 / 0.9 ≈ 0.33. Equal spans give 1.0, which also covers both spans being zero,
        // as when all three bookmarks are missing.
        var ratio = tempo == duration
            ? 1.0
            : tempo.TotalSeconds / duration.TotalSeconds;

        // Without an impact sample both force values become -1. Otherwise the time offset is
        // positive when peak Mz comes after the impact bookmark.
        var impactForce = impactSample is not null ? impactSample.Mz.Value : -1;
        var timeToImpactForce = impactSample is not null
            ? impactSample.Time.TotalSeconds - impact.TotalSeconds
            : -1;

        return new GolfFactsTsvData(startOfTakeAway, topOfSwing, impact, totalDuration.TotalSeconds, ratio, impactForce, timeToImpactForce, clubName);
    }
}
