/*
 * Produces a shared stream of a person's estimated mass from force plate samples. Each time the
 * sport or user-entered weight changes, the latest pair is evaluated: an entered weight is
 * returned as is; otherwise each plate with samples adds a mass found by a sport-specific routine,
 * and the sum is emitted, or None when it is zero. Repeated equal results are dropped and delivery
 * moves to the default scheduler.
 */
using DynamicData.Kernel;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using TelnoRen.Model.DataComputation;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.PersonWeight;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using UnitsNet;

namespace TelnoRen.Model.Analysis.PersonWeight;

public sealed class PersonWeightAnalysisFromForceData : IPersonWeightAnalysis, IDisposable
{
    private bool _isDisposed;

    public PersonWeightAnalysisFromForceData(
        IReadOnlyCollection<IForcePlateView> forceDataWithLayout,
        IObservable<SportEnum> sportObs,
        IObservable<Mass?> userWeight,
        ISchedulers schedulers)
    {
        ArgumentNullException.ThrowIfNull(forceDataWithLayout);
        ArgumentNullException.ThrowIfNull(sportObs);
        ArgumentNullException.ThrowIfNull(schedulers);

        foreach (var forcePlateView in forceDataWithLayout)
        {
            ArgumentNullException.ThrowIfNull(forcePlateView);
        }

        // With no plates the stream completes without emitting, so subscribers never see None.
        if (forceDataWithLayout.Count == 0)
        {
            PersonWeight = Observable.Empty<Optional<Mass>>();
        }
        else
        {
            // CombineLatest emits nothing until both sources have produced a value; Replay(1) with
            // RefCount shares one upstream subscription and gives late subscribers the last
            // result.
            PersonWeight = sportObs
                .CombineLatest(
                    userWeight,
                    (sport, weight) => (sport, weight))
                .Select(v => AnalysePersonMass(forceDataWithLayout, v.sport, v.weight))
                .DistinctUntilChanged()
                .ObserveOn(schedulers.Default)
                .Do(v => Log.Model.Info($"Person Weight is {v}"))
                .Replay(1)
                .RefCount();
        }
    }

    private static Optional<Mass> AnalysePersonMass(IEnumerable<IForcePlateView> forceDataWithLayout, SportEnum sport, Mass? weight)
    {
        if (weight.HasValue)
        {
            return weight.Value;
        }

        var totalForceMass = Mass.Zero;

        foreach (var forcePlateView in forceDataWithLayout)
        {
            // Plates without samples are skipped rather than analysed.
            if (forcePlateView.Data.Count <= 0) continue;
            
            var sportPersonMass = GetPersonWeightForSport(sport, forcePlateView.Data);
            
            if (sportPersonMass.HasValue)
            {
                totalForceMass += sportPersonMass.Value;
            }
        }

        // A zero tolerance makes this an exact comparison; for example, plates giving 40 kg and 35
        // kg return 75 kg.
        return !totalForceMass.Equals(Mass.Zero, Mass.Zero) ? totalForceMass : Optional<Mass>.None;
    }

    private static Optional<Mass> GetPersonWeightForSport(SportEnum sportEnum, IReadOnlyList<ForceSample> frames)
    {
        Optional<Mass> personMass;        
        // Ski jumping uses its own mass finder; every other sport uses the general helper.
        if (sportEnum == SportEnum.SkiJump)
        {
            personMass = SkiJumpProtocolAnalysis.FindPersonMass(frames);
        }
        else
        {
            personMass = PersonWeightHelper.GetPersonWeight(frames);
        }

        return personMass;
    }

    public IObservable<Optional<Mass>> PersonWeight { get; }

    public void Dispose()
    {
        // Repeated calls return early here.
        if (_isDisposed)
        {
            return;
        }

        try
        {
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
