/*
 * Turns free-text camera angle names into CameraAngleEnum values. Both public parsers lower-case
 * the input, try a case-insensitive enum-name parse, and otherwise fall back to TryLevenshtein,
 * which scores the text against the per-angle alias lists in LegacyAngleNameMapping. Only
 * ParseCameraAngle remembers the fallback results, in a process-wide dictionary keyed by the
 * lowered name.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;

namespace MelraLin.Video.Core
{
    public static class CameraAngleNameParseHelper
    {
        /// <summary>
        /// Shared by all threads and never cleared. It holds only fallback results, because a
        /// successful enum parse returns before anything is stored.
        /// </summary>
        private static readonly ConcurrentDictionary<string, CameraAngleEnum> NameToAngleCache
            = new ConcurrentDictionary<string, CameraAngleEnum>();

        /// <summary>
        /// Alias lists per angle, all lower-case so they compare against the lowered input. Built
        /// once in the static constructor and only read afterwards.
        /// </summary>
        private static readonly Dictionary<CameraAngleEnum, string[]> LegacyAngleNameMapping;

        static CameraAngleNameParseHelper()
        {
            // NotSet and Unknown are candidates too, so text close to "not set" resolves to NotSet
            // rather than to Unknown.
            LegacyAngleNameMapping = new Dictionary<CameraAngleEnum, string[]>
                                     {
                                         {CameraAngleEnum.NotSet, new[] {"not set"}},
                                         {CameraAngleEnum.Unknown, new[] {"default angle", "other", "unknown", "default"}},
                                         {
                                             CameraAngleEnum.DownTheLine,
                                             new[] {"down the line", "down line", "side"}
                                         },
                                         {CameraAngleEnum.TopDown, new[] {"top down", "topdown"}},
                                         {
                                             CameraAngleEnum.FaceOnLeft,
                                             new[] {"face on left", "left", "left face on"}
                                         },
                                         {
                                             CameraAngleEnum.FaceOnRight,
                                             new[]
                                             {
                                                 "front", "face on", "face on right", "right", "right face",
                                                 "right face on"
                                             }
                                         },
                                         {CameraAngleEnum.Freehand, new[] {"freehand", "hand held"}}
                                     };
        }

        public static CameraAngleEnum ParseCameraAngle(string angleName)
        {
            // Null or empty input maps to NotSet without touching the cache.
            if (string.IsNullOrEmpty(angleName))
                return CameraAngleEnum.NotSet;
            // Lowering first makes the cache key case-insensitive, so "Side" and "SIDE" share one
            // entry.
            angleName = angleName.ToLowerInvariant();
            CameraAngleEnum resultAngle;

            // try get from cache or
            // try get from Enum
            if (NameToAngleCache.TryGetValue(angleName, out resultAngle) ||
                TryEnumParse(angleName, out resultAngle))
                return resultAngle;
            // Example: "side view" is no enum name, so it is scored against every alias. If the
            // best score belongs to DownTheLine and is at least 0.3, DownTheLine is stored and
            // returned.
            resultAngle = TryLevenshtein(angleName);
            // The indexer overwrites an existing entry instead of failing, so two threads
            // resolving the same new name at once both store without error.
            NameToAngleCache[angleName] = resultAngle;
            return resultAngle;
        }

        /// <summary>
        /// Same lookup as ParseCameraAngle, but it neither reads nor writes NameToAngleCache, so
        /// each call with a non-enum name repeats the full similarity scan.
        /// </summary>
        public static CameraAngleEnum ParsecameraAngleUncached(string angleName)
        {
            if (string.IsNullOrEmpty(angleName))
                return CameraAngleEnum.NotSet;
            angleName = angleName.ToLowerInvariant();

            CameraAngleEnum resultAngle;

            // try get from Enum
            return TryEnumParse(angleName, out resultAngle) ? resultAngle : TryLevenshtein(angleName);
        }

        /// <summary>
        /// Scores each angle by the best GetSimilarity value among its aliases, then keeps the
        /// MatchResult that ArgMax picks by score.
        /// </summary>
        private static CameraAngleEnum TryLevenshtein(string angleName)
        {
            var results = new List<MatchResult>();

            //try one by one
            foreach (var pair in LegacyAngleNameMapping)
            {
                var retSimular = pair.Value.Select((sim, i) => angleName.ToLowerInvariant().GetSimilarity(sim));
                results.Add(new MatchResult(pair.Key, retSimular.Max()));
            }

            var maxResult = results.ArgMax(v => v.Value);
            // A best score under 0.3 counts as no match and yields Unknown. For example, a best
            // score of 0.25 gives Unknown, while 0.3 gives the matched angle.
            return maxResult.Value < 0.3 ? CameraAngleEnum.Unknown : maxResult.Angle;
        }

        private static bool TryEnumParse(string angleName, out CameraAngleEnum cameraAngleEnum)
        {
            // The match ignores case, so "topdown" succeeds here directly, while "top down" with a
            // space fails and goes to the similarity fallback. Enum.TryParse also accepts numeric
            // text.
            if (Enum.TryParse(angleName, true, out cameraAngleEnum))
                return true;

            // On failure the out value is set to NotSet explicitly instead of keeping what
            // Enum.TryParse wrote.
            cameraAngleEnum = CameraAngleEnum.NotSet;
            return false;
        }

        #region Nested type: MatchResult

        /// <summary>
        /// Pairs an angle with its highest alias similarity so that ArgMax can choose the winner.
        /// </summary>
        private class MatchResult
        {
            public readonly CameraAngleEnum Angle;
            public readonly double Value;

            public MatchResult(CameraAngleEnum angle, double value)
            {
                Angle = angle;
                Value = value;
            }
        }

        #endregion
    }
}
