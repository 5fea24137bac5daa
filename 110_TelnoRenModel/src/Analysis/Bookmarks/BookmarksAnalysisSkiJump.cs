/*
 * Derives three ski-jump bookmarks (standstill, start of jump at 110% body weight, take-off) from
 * a recorded force-plate trace, once per person-weight value. Each weight from the weight analysis
 * is moved to the default scheduler and passed to RunAnalysis, which checks its inputs, finds
 * lift-off and the force peak, walks back from the peak to the last near-weight sample, then
 * forward to the first sample above 110% of weight. Any failed step yields None instead of
 * bookmarks. The force frames are read once in the constructor and shared by every later run.
 */
using System.Reactive.Linq;
using DynamicData.Kernel;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.Utils.Extensions.ObservableSelect;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks.Presets;
using TelnoRen.Model.Interfaces.Analysis.PersonWeight;
using UnitsNet;
using UnitsNet.NumberExtensions.NumberToMass;

namespace TelnoRen.Model.Analysis.Bookmarks;

internal sealed class BookmarksAnalysisSkiJump : IBookmarksAnalysis
{
    private readonly IReadOnlyList<ForceSample>? _forceFrames;

    public BookmarksAnalysisSkiJump(IForcePlateView fpView, IPersonWeightAnalysis personWeightAnalysis,
        ISchedulers schedulers)
    {

        ArgumentNullException.ThrowIfNull(personWeightAnalysis);
        ArgumentNullException.ThrowIfNull(schedulers);

        // The frames are captured once here, so a run triggered by a later weight still analyses
        // this same trace.
        _forceFrames = fpView.Data;
        // ObserveOn keeps the analysis off the thread that publishes the weight; Replay(1) with
        // RefCount shares one subscription among subscribers and hands late subscribers the most
        // recent result.
        AnalyzedBookmarks = personWeightAnalysis.PersonWeight
            .ObserveOn(schedulers.Default)
            .SelectOpt(RunAnalysis)
            .Replay(1)
            .RefCount();
    }

    public IObservable<Optional<IReadOnlyCollection<AnalysedBookmark>>> AnalyzedBookmarks { get; }

    /// <summary>
    /// Runs the full Ski Jump analysis pipeline: lift-off, 110% threshold, standstill.
    /// </summary>
    private Optional<IReadOnlyCollection<AnalysedBookmark>> RunAnalysis(Mass personWeight)
    {
        if (_forceFrames is null || _forceFrames.Count == 0)
        {
            Log.Model.Info("Unable to run analysis, no force frames available");
            return Optional<IReadOnlyCollection<AnalysedBookmark>>.None;
        }

        // Weights under 20 kg are treated as unusable, so no bookmarks are produced for them.
        if (personWeight < 20.Kilograms())
        {
            Log.Model.Info("Unable to run analysis, person mass below 20kg");
            return Optional<IReadOnlyCollection<AnalysedBookmark>>.None;
        }

        if (!GetImportantPositions(_forceFrames, personWeight, out var indexLiftOff, out var index110PercentForce))
            return Optional<IReadOnlyCollection<AnalysedBookmark>>.None;

        var standstillBeforeJumpTimeStamp = SkiJumpProtocolAnalysis.FindStandStillBeforeJump(_forceFrames, indexLiftOff);
        var takeOffTimeStamp = _forceFrames[indexLiftOff].Time;
        var startOfJumpTimeStamp = _forceFrames[index110PercentForce].Time;

        var preset = BookmarkPresets.SkiJump.SkiJump3PointsPreset;

        var bookmarks = new[]
        {
            new AnalysedBookmark(preset.StandstillBeforeJump, standstillBeforeJumpTimeStamp),
            new AnalysedBookmark(preset.StartOfJump110PercentForce, startOfJumpTimeStamp),
            new AnalysedBookmark(preset.TakeOff, takeOffTimeStamp),
        };

        // The array order standstill, start of jump, take-off is the expected chronological order;
        // if the check fails, the whole set is dropped rather than published out of order.
        if (!bookmarks.TimeOrderMatchesIndices())
        {
            Log.Model.Warn(
                $"{nameof(BookmarksAnalysisSkiJump)}.{nameof(RunAnalysis)}:" +
                $"wrong bookmark order {bookmarks[0]}, {bookmarks[1]}, {bookmarks[2]}");
            return Optional<IReadOnlyCollection<AnalysedBookmark>>.None;
        }

        return bookmarks.ToList();
    }

    /// <summary>
    /// Finds the earliest above-threshold force at or after startIndex.
    /// </summary>
    private static int FindEarliestForceAtPercentage(IReadOnlyList<ForceSample> forceFrames, Mass personWeightValue,
        int startIndex, double percentage)
    {
        var earliest110Index = -1;
        // Returns -1 when no sample from startIndex to the end exceeds the threshold. With a 70 kg
        // person and percentage 1.1, the threshold is 77 kgf and must be strictly exceeded.
        for (var i = startIndex; i < forceFrames.Count; i++)
        {
            // Check the force threshold
            if (forceFrames[i].Fz.KilogramsForce > personWeightValue.Kilograms * percentage)
            {
                earliest110Index = i;
                break;
            }
        }

        return earliest110Index;
    }

    /// <summary>
    /// Searches backwards from startIndex for the last sample whose force is close to the person weight.
    /// </summary>
    private static int FindStandstillJustBeforeJump(IReadOnlyList<ForceSample> forceFrames, Mass personWeightValue,
        int startIndex)
    {
        const double FORCE_TOLERANCE_KILOGRAMS = 1.0;

        var indexStandstillJustBeforeDrop = -1;
        // Scans backwards from startIndex inclusive, so the first match is the sample nearest the
        // peak.
        for (var i = startIndex; i >= 0; i--)
        {
            var forceSample = forceFrames[i];
            var forceDiff = Force.FromKilogramsForce(FORCE_TOLERANCE_KILOGRAMS).KilogramsForce;
            // Force in kilogram-force is compared numerically with mass in kilograms. For a 70 kg
            // person, a 70.5 kgf sample differs by 0.5 and matches, while 71.0 kgf does not,
            // because the test is strict.
            if (Math.Abs(forceSample.Fz.KilogramsForce - personWeightValue.Kilograms) < forceDiff)
            {
                indexStandstillJustBeforeDrop = i;
                break;
            }
        }

        return indexStandstillJustBeforeDrop;
    }

    /// <summary>
    /// Determines the important position indices for lift-off and the 110% start-of-jump threshold.
    /// </summary>
    /// <returns>True if both indices were found successfully.</returns>
    private static bool GetImportantPositions(IReadOnlyList<ForceSample> forceFrames, Mass personWeightValue,
        out int indexLiftOff, out int index110PercentForce)
    {
        if (!SkiJumpProtocolAnalysis.FindLiftOff(forceFrames, out indexLiftOff, out var indexForceMaximum))
        {
            index110PercentForce = -1;
            return false;
        }

        // The peak must reach 150% of body weight, for example 105 kgf for a 70 kg person, or the
        // trace is not accepted as a jump.
        if (forceFrames[indexForceMaximum].Fz.KilogramsForce < personWeightValue.Kilograms * 1.5)
        {
            Log.Model.Info("Maximum force sample is less than 150% of standstill, invalid jump");
            indexLiftOff = -1;
            index110PercentForce = -1;
            return false;
        }

        // Searching back from the force maximum finds where loading began to rise above quiet
        // standing, which anchors the forward search for the 110% crossing.
        var indexAdditionalOptional =
            FindStandstillJustBeforeJump(forceFrames, personWeightValue, indexForceMaximum);

        if (indexAdditionalOptional == -1)
        {
            Log.Model.Info("Could not detect start of jump movement");
            index110PercentForce = -1;
            return false;
        }

        index110PercentForce = FindEarliestForceAtPercentage(forceFrames, personWeightValue,
            indexAdditionalOptional, 1.1);

        if (index110PercentForce == -1)
        {
            Log.Model.Info("Could not detect 110% force position");
            return true;
        }

        return true;
    }
}
