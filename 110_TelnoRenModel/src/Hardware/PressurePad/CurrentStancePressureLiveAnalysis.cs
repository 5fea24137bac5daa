/*
 * Turns each pressure view raised by the filtered pressure data into a stance sample, built from
 * the newest filtered sample, the latest handedness, and the pad version and layout. The pipeline
 * is set up once in the constructor and exposed as CurrentStance, and nothing runs until something
 * subscribes.
 */
using System.Reactive.Linq;
using DynamicData.Kernel;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.Utils.Extensions;
using TelnoRen.Model.Analysis.Live;
using TelnoRen.Model.Analysis.Stance;
using TelnoRen.Model.Interfaces.Analysis;

namespace TelnoRen.Model.Hardware.PressurePad;

public sealed class CurrentStancePressureLiveAnalysis : ICurrentStanceAnalysisLive
{
    public CurrentStancePressureLiveAnalysis(
        PressurePadVersion pressurePadVersion,
        IPressurePadLayout pressurePadLayout,
        PressureDataViewLive filteredPressureData,
        IObservable<bool> isLeftHandedObs)
    {
        ArgumentNullException.ThrowIfNull(pressurePadVersion);
        ArgumentNullException.ThrowIfNull(pressurePadLayout);
        ArgumentNullException.ThrowIfNull(filteredPressureData);
        ArgumentNullException.ThrowIfNull(isLeftHandedObs);
        // A handler is attached to the event for each subscription and removed when that
        // subscription is disposed.
        var pressureEachSampleObs = Observable.FromEvent<IPressurePadView>(
            h => filteredPressureData.PressureView += h,
            h => filteredPressureData.PressureView -= h);
        var cellBounds = pressurePadLayout.CellBounds;

        CurrentStance = pressureEachSampleObs
            .Select(static v => v.FilteredSamples[^1])
            .WithLatestFrom(isLeftHandedObs, (processedSample, leftHanded) =>
                AccumulatedFootPrintMaker.Create(processedSample, pressurePadVersion,
                    pressurePadLayout, cellBounds, leftHanded))
            .Cast<IStanceSample>()
            .ToOptional();
    }

    public IObservable<Optional<IStanceSample>> CurrentStance { get; }
}
