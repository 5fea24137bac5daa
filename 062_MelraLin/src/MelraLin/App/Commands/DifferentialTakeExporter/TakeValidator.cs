/*
 * Checks that every video clip of a take has a non-empty path pointing to an existing file, and
 * caches the answer for the rest of the process.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.DomainModel.Entities.Videos;

namespace MelraLin.App.Commands.DifferentialTakeExporter;

// Inside namespace MelraLin, "Take" alone is namespace MelraLin.Take (022); the entity is meant.
using Take = MelraLin.MotionCatalyst.DomainModel.Entities.Takes.Take;

public static class TakeValidator
{
    private static readonly ConcurrentDictionary<string, bool> VideoFileCache = new ConcurrentDictionary<string, bool>();

    public static bool ValidateTake(Take take)
    {
        // Takes with the same date and session id share one cached answer, and a missing session
        // leaves that part of the key empty.
        return VideoFileCache.GetOrAdd($"{take.Date}_{take.Session?.Id}", _ => ValidateVideoFiles(take));
    }

    private static bool ValidateVideoFiles(Take take)
    {
        // All returns true for a take with no clips, so such a take passes.
        return take.Data.Videos.All(clip =>
            !string.IsNullOrEmpty(clip.VideoFilePathAbsolute) && System.IO.File.Exists(clip.VideoFilePathAbsolute));
    }
}
