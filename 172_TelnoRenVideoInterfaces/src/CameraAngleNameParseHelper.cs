using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using TelnoRen.Video.Common;
using TelnoRen.Utilities.Extensions;

namespace TelnoRen.Video.Interfaces
{
    /// <summary>
    /// Cache and lookups use plain Dictionary with no locking, so concurrent calls to
    /// ParseCameraAngle can corrupt the cache.
    /// </summary>
    public static class CameraAngleNameParseHelper
    {
        private static readonly Dictionary<string, CameraAngleEnum> NameToAngleCache =
            new Dictionary<string, CameraAngleEnum>();

        //
        // Angle names legacy mapping.
        //
        // These are alternative names of camera angles. They were used
        // by customers mistakenly describing the angle in some manner.
        // This dictionary maps the name of the angle to an array of
        // string representation of all its legacy names.
        //
        private static readonly Dictionary<CameraAngleEnum, string[]> LegacyAngleNameMapping =
            new Dictionary<CameraAngleEnum, string[]>
            {
                { CameraAngleEnum.NotSet, new[] { "not set" } },
                { CameraAngleEnum.DefaultAngle, new[] { "default angle", "other", "unknown", "default" } },
                { CameraAngleEnum.DownTheLine, new[] { "down the line", "down line", "side" } },
                { CameraAngleEnum.Topdown, new[] { "top down", "topdown" } },
                { CameraAngleEnum.LeftFaceOn, new[] { "face on left", "left", "left face on" } },
                { CameraAngleEnum.RightFaceOn, new[] { "front", "face on", "face on right", "right", "right face", "right face on" } },
                { CameraAngleEnum.FreeHand, new[] { "freehand", "hand held" } }
            };

        /// <summary>
        /// Given a name of a camera angle, return a corresponding enum value.
        /// It will fall-back to heuristics in an attempt to deal with mistakes
        /// in how the camera angle name is written in cases when the named
        /// angle does not exist in the CameraAngleEnum.
        /// </summary>
        /// <param name="angleName">The name of a camera angle.</param>
        /// <returns>A corresponding CameraAngleEnum to the given name.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Getting camera angle is critical; Generic exceptions is handling in the code")]
        public static CameraAngleEnum ParseCameraAngle(string angleName)
        {
			// Null and empty names map to NotSet and are never cached.
			if (string.IsNullOrEmpty(angleName))
			{
				return CameraAngleEnum.NotSet;
			}

			// Lowercasing first makes cache keys case-insensitive, so "Side" and "side" share one
			// entry.
			angleName = angleName.ToLowerInvariant();
            CameraAngleEnum angle;
            CameraAngleEnum parsedAngle;            

			//
			// Is this name cached already?
			//
			if (NameToAngleCache.TryGetValue(angleName, out angle))
			{
				return angle;
			}

			//
			// Is it a valid enum value?
			//
			if (Enum.TryParse(angleName, true, out parsedAngle))
			{
				//
				// Cache this name.
				//
				NameToAngleCache[angleName] = parsedAngle;
				return parsedAngle;
			}

            //
            // This seems to be a legacy name or an unrecognized angle.
            // Fall-back to heuristics.
            //

            //
            // Calculate similarity of the given name to each angle.
            //
            var results = new List<MatchResult>();

            // Each angle scores as the best similarity among its legacy names, so one close alias
            // is enough to win regardless of how many others it lists.
            foreach (var pair in LegacyAngleNameMapping)
            {
                var legacyAngleNames = pair.Value;
                // angleName is already lowercase here; the legacy names are all lowercase too, so
                // comparison is case consistent.
                var similarityValues = legacyAngleNames.Select(name => angleName.ToLowerInvariant().GetSimilarity(name));
                results.Add(new MatchResult(pair.Key, similarityValues.Max()));
            }

            //
            // Pick the most similar angle and return its value.
            // 

            var bestResult = results.ArgMax(x => x.Value);

            //
            // If the goodness of the result is too low,
            // then return a DefaultAngle.
            // This would let the application to run the
            // angle detector and automatically find the
            // angle of a video.
            //
            var chosenAngle = (bestResult.Value < 0.3) ?
                    CameraAngleEnum.DefaultAngle :
                     bestResult.Angle;

            //
            // Cache this name so that it's not being checked for similarity again and again.
            //
            NameToAngleCache[angleName] = chosenAngle;
            return chosenAngle;
        }

        /// <summary>
        /// Pairs an angle with its best similarity score for choosing the winner.
        /// </summary>
        internal class MatchResult
          {
            public readonly CameraAngleEnum Angle;
            public readonly double Value;

            public MatchResult(CameraAngleEnum angle, double value)
			{
                Angle = angle;
                Value = value;
            }
        }
    }
}
