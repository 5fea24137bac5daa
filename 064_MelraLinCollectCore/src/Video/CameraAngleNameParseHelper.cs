/*
 * Maps free-text camera angle names to CameraAngleEnum values. Input is lowercased, then checked
 * against a shared cache, then against the enum's own names, and finally scored against alias
 * lists, with weak scores falling back to Unknown. Only results from the alias scoring are written
 * to the cache, so enum-name hits are parsed again on each call. The uncached variant runs the
 * same two steps without touching the cache, and TryGetCached only reads it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using static TelnoRen.Utilities.Extensions.StringExtensions;

namespace MelraLin.Collect.Core.Video;

public static class CameraAngleNameParseHelper
{
    /// <summary>
    /// Keys are lowercased names so that all entry points agree; ConcurrentDictionary lets parsers
    /// on different threads read and add entries.
    /// </summary>
    private static readonly ConcurrentDictionary<string, CameraAngleEnum> NameToAngleCache
        = new();

    /// <summary>
    /// Alias lists for each angle, used only by the similarity fallback; NotSet has an alias too,
    /// so a fuzzy match can return it.
    /// </summary>
    private static readonly Dictionary<CameraAngleEnum, string[]> LegacyAngleNameMapping
        = new()
        {
            { CameraAngleEnum.NotSet, ["not set"] },
            { CameraAngleEnum.Unknown, ["default angle", "other", "unknown", "default"] },
            { CameraAngleEnum.DownTheLine, ["down the line", "down line", "side"] },
            { CameraAngleEnum.TopDown, ["top down", "topdown"] },
            { CameraAngleEnum.FaceOnLeft, ["face on left", "left", "left face on"] },
            { CameraAngleEnum.FaceOnRight, ["front", "face on", "face on right", "right", "right face", "right face on"] },
            { CameraAngleEnum.Freehand, ["freehand", "hand held"] }
        };

    public static CameraAngleEnum ParseCameraAngle(string angleName)
    {
        if (string.IsNullOrEmpty(angleName))
        {
            return CameraAngleEnum.NotSet;
        }

        angleName = angleName.ToLowerInvariant();

        if (NameToAngleCache.TryGetValue(angleName, out CameraAngleEnum result))
        {
            return result;
        }

        if (TryEnumParse(angleName, out CameraAngleEnum eParse))
        {
            return eParse;
        }

        result = TryLevenshtein(angleName);
        // Indexer assignment overwrites rather than throwing, so two threads computing the same
        // name at once both succeed.
        NameToAngleCache[angleName] = result;

        return result;
    }

    public static CameraAngleEnum ParsecameraAngleUncached(string angleName)
    {
        if (string.IsNullOrEmpty(angleName))
        {
            return CameraAngleEnum.NotSet;
        }

        angleName = angleName.ToLowerInvariant();

        if (!TryEnumParse(angleName, out CameraAngleEnum cameraAngleEnum))
        {
            return TryLevenshtein(angleName);
        }

        return cameraAngleEnum;
    }

    // Non-mutating lookup for read paths: returns false on a cache miss without inserting.
    internal static bool TryGetCached(string angleName, out CameraAngleEnum angle)
    {
        return NameToAngleCache.TryGetValue(angleName.ToLowerInvariant(), out angle);
    }

    private static CameraAngleEnum TryLevenshtein(string angleName)
    {
        List<MatchResult> maxMatches = [];

        foreach (KeyValuePair<CameraAngleEnum, string[]> kvp in LegacyAngleNameMapping)
        {
            IEnumerable<double> matchResults = kvp.Value
                .Select((b, i) => angleName.ToLowerInvariant().GetSimilarity(b));

            maxMatches.Add(new MatchResult(kvp.Key, matchResults.Max()));
        }

        MatchResult maxMatchResult = maxMatches.ArgMax(v => v.Value);

        // Each angle is scored by its best-matching alias and the top-scoring angle wins, but if
        // that top score is below 0.30 the name is treated as Unknown: a best score of 0.25, for
        // example, gives Unknown.
        return maxMatchResult.Value < 0.30 ? CameraAngleEnum.Unknown : maxMatchResult.Angle;
    }

    private static bool TryEnumParse(string angleName, out CameraAngleEnum cameraAngleEnum)
    {
        // Matching is case-insensitive, and numeric strings such as "3" also succeed here because
        // Enum.TryParse accepts them.
        if (Enum.TryParse(angleName, true, out CameraAngleEnum result))
        {
            cameraAngleEnum = result;
            return true;
        }

        cameraAngleEnum = CameraAngleEnum.NotSet;
        return false;
    }

    private sealed class MatchResult(CameraAngleEnum angle, double value)
    {
        public readonly CameraAngleEnum Angle = angle;

        public readonly double Value = value;
    }
}
