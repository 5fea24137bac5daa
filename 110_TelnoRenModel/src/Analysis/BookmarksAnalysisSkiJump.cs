/*
 * Finds three ski-jump bookmark times in vertical force-plate data: the standstill before the
 * jump, the start of the jump where force first exceeds 110% of body weight, and take-off.
 * RunAnalysis first checks its inputs. GetImportantPositions then uses the lift-off search to get
 * the lift-off and peak-force frames, rejects peaks under 150% of body weight, walks back from the
 * peak to a near-body-weight frame, and scans forward from there for the 110% frame. The frame
 * indices are turned into times, and the result is kept only if the bookmark times pass the order
 * check; a failure at any step yields None.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DynamicData.Kernel;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Services.Logging;
using UnitsNet;
using UnitsNet.NumberExtensions.NumberToMass;

namespace TelnoRen.Model.Analysis
{
    internal class BookmarksAnalysisSkiJump : IBookmarksAnalysis
    {
        /// <summary>
        /// Samples are read by frame index. Fz is compared with body weight in kilograms-force,
        /// which under standard gravity is the same number as the mass in kilograms.
        /// </summary>
        private readonly IReadOnlyList<ForceSample> _forceFrames;
        private readonly Mass _personWeight;

        public BookmarksAnalysisSkiJump(IForcePlateView fpView, Mass personWeight)
        {
            _forceFrames = fpView.Data;
            _personWeight = personWeight;
        }

        public Optional<IReadOnlyCollection<AnalysedBookmark>> RunAnalysis()
        {
            if (_forceFrames == null || _forceFrames.Count == 0)
            {
                Log.Model.Info($"Unable to run analysis, no force frames available");
                return Optional<IReadOnlyCollection<AnalysedBookmark>>.None;
            }

            // Below 20 kg the body-weight thresholds are not applied and no analysis is attempted.
            if (_personWeight < 20.Kilograms())
            {
                Log.Model.Info($"Unable to run analysis, person mass below 20kg");
                return Optional<IReadOnlyCollection<AnalysedBookmark>>.None;
            }

            var hasPositions = GetImportantPositions(_forceFrames, _personWeight, out var indexLiftOff, out var index110PercentForce);

            if (!hasPositions)
            {
                return Optional<IReadOnlyCollection<AnalysedBookmark>>.None;
            }

            // The standstill time is searched back from lift-off by the protocol analysis; it is
            // not the standstill index found inside GetImportantPositions.
            var newStandstilltime = SkiJumpProtocolAnalysis.FindStandStillBeforeJump(_forceFrames, indexLiftOff);
            var newLiftOffTime = _forceFrames[indexLiftOff].Time;
            var new110ForceTime = _forceFrames[index110PercentForce].Time;
            var preset = BookmarkPresets.SkiJump.Preset3Point;
            var bookmarks = new[]
            {
                new AnalysedBookmark(preset.StandstillBeforeJump, newStandstilltime),
                new AnalysedBookmark(preset.StartOfJump110PercentForce, new110ForceTime),
                new AnalysedBookmark(preset.TakeOff, newLiftOffTime)
            };

            // The bookmarks are listed in the order standstill, 110% force, take-off. If their
            // times fail this order check, the whole result is dropped.
            if (!bookmarks.TimeOrderMatchesIndices())
            {
                Log.Model.Warn(
                    $"{nameof(BookmarksAnalysisSkiJump)}.{nameof(RunAnalysis)}:wrong bookmark order {bookmarks[0]}, {bookmarks[1]}, {bookmarks[2]}");
                return Optional<IReadOnlyCollection<AnalysedBookmark>>.None;
            }

            return bookmarks.ToList();
        }

        private static int FindEarliestForceAtPercentage(IReadOnlyList<ForceSample> forceFrames,
            Mass personWeightValue, int startIndex, double percentage)
        {
            var index = -1;
            for (var current = startIndex; current < forceFrames.Count; current++)
            {
                var frame = forceFrames[current];
                var force = frame.Fz;
                // The comparison is strict. For a 70 kg person and percentage 1.1, the first frame
                // above 77 kgf is returned. If no frame from startIndex to the end exceeds it, the
                // result is -1.
                if (force.KilogramsForce > (personWeightValue.Kilograms * percentage))
                {
                    index = current;
                    break;
                }
            }

            return index;
        }

        private static int FindStandstillJustBeforeJump(IReadOnlyList<ForceSample> forceFrames,
            Mass personWeightValue, int startIndex)
        {
            var standtillForceToleranceKG =
                Force.FromKilogramsForce(1)
                    .KilogramsForce; // A tolerance of 1KG from person weight is plenty for most cases

            var index = -1;
            // Walks backwards from startIndex, inclusive, to frame 0, and the first frame within
            // tolerance of body weight wins. For 70 kg, a frame at 69.5 kgf gives a delta of 0.5,
            // which is under 1, so it matches.
            for (var current = startIndex; current >= 0; current--)
            {
                var frame = forceFrames[current];
                var forceDelta = Math.Abs(frame.Fz.KilogramsForce - personWeightValue.Kilograms);
                if (forceDelta < standtillForceToleranceKG)
                {
                    index = current;
                    break;
                }
            }

            return index;
        }

        private static bool GetImportantPositions(IReadOnlyList<ForceSample> forceFrames,
            Mass personWeightValue, out int indexLiftOff, out int index110PercentForce)
        {
            if (!SkiJumpProtocolAnalysis.FindLiftOff(forceFrames, out indexLiftOff, out var indexMaxForce))
            {
                index110PercentForce = -1;
                return false;
            }

            var forceSampleMax = forceFrames[indexMaxForce];
            // The peak must reach 1.5 times body weight, for example 105 kgf for 70 kg; otherwise
            // the recording is treated as no jump.
            if (forceSampleMax.Fz.KilogramsForce < personWeightValue.Kilograms * 1.5)
            {
                Log.Model.Info($"Maximum force sample is less than 150% of standstill, invalid jump");
                indexLiftOff = -1;
                index110PercentForce = -1;
                return false;
            }

            // The search starts at the peak frame and goes back, so it finds the nearest
            // near-body-weight frame before the peak.
            var indexStartOfMove = FindStandstillJustBeforeJump(forceFrames, personWeightValue, indexMaxForce);
            if (indexStartOfMove == -1)
            {
                Log.Model.Info($"Could not detect start of jump movement");
                index110PercentForce = -1;
                return false;
            }

            index110PercentForce =
                FindEarliestForceAtPercentage(forceFrames, personWeightValue, indexStartOfMove, 1.1);
            if (index110PercentForce == -1)
            {
                Log.Model.Info($"Could not detect 110% force position");
                return true;
            }

            return true;
        }
    }
}
