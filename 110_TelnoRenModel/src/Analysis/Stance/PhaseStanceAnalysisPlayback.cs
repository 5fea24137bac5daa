/*
 * Produces per-phase stance results from bookmarks and republishes them whenever the bookmarks,
 * activity or foot length change. Each combined emission runs CreateStance, which returns nothing,
 * gives every bookmark type one override stance, or pairs each bookmark with the valid stance
 * sample nearest in time. IsBusy goes true around each computation and false after it. Repeated
 * results are dropped, a failure is logged and replaced by a single empty result, and the latest
 * value is replayed to new subscribers while any subscriber remains.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData.Kernel;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Analysis.Stance;
using TelnoRen.Utilities;
using UnitsNet;

namespace TelnoRen.Model.Analysis.Stance;

public sealed class PhaseStanceAnalysisPlayback : IPhaseStanceAnalysisPlayback
{
    private bool _isDisposed = false;
    private readonly DisposableGroup _cds = new();
    /// <summary>
    /// Starts as true, so subscribers see busy until the first computation finishes.
    /// </summary>
    private readonly BehaviorSubject<bool> _isBusyObs = new(true);

    public PhaseStanceAnalysisPlayback(
        IBookmarksModel bookmarksModel,
        ITakeDataView dataView,
        IStanceAnalysisPlayback stanceAnalysis)
    {
        ArgumentNullException.ThrowIfNull(bookmarksModel);
        ArgumentNullException.ThrowIfNull(dataView);

        // CombineLatest emits only once all three sources have produced a value.
        // SensorPlateVersion and IsLeftHanded are read when each computation runs, so a change to
        // either one alone does not trigger a recompute.
        PhaseStances = bookmarksModel.Bookmarks
            .CombineLatest(
                dataView.Activity,
                dataView.PersonFootLength,
                (b, activity, footLength) =>
                {
                    // The finally block sets busy back to false even when CreateStance throws, and
                    // the exception then flows on to Catch.
                    try
                    {
                        _isBusyObs.OnNext(true);
                        return CreateStance(b, stanceAnalysis, dataView.SensorPlateVersion, activity, footLength, dataView.IsLeftHanded);
                    }
                    finally
                    {
                        _isBusyObs.OnNext(false);
                    }
                })
            .DistinctUntilChanged()                 // don't emit if nothing changed
            .Catch<Optional<IPhaseStanceAnalysisResult>, Exception>(e =>
            {
                Log.Model.Warn(e, "Failed to create StanceSample");
                // Observable.Return emits None and then completes, so after one failure this
                // stream produces no further stances.
                return Observable.Return(Optional<IPhaseStanceAnalysisResult>.None);
            })
            .Replay(1)
            .RefCount()!;
    }
    
    public IObservable<bool> IsBusy => _isBusyObs;

    public IObservable<Optional<IPhaseStanceAnalysisResult>> PhaseStances { get; }

    /// <summary>
    /// Repeated calls return early. The flag is set in finally, so a dispose that throws is not
    /// attempted again.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _cds.Dispose();
            _isBusyObs.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Returns None when there is no plate version, no bookmarks or no valid samples. Otherwise it
    /// returns a map from bookmark TypeID to a stance sample, together with the bookmarks
    /// themselves.
    /// </summary>
    private static Optional<IPhaseStanceAnalysisResult> CreateStance(
        BookmarkList bookmarks,
        IStanceAnalysisPlayback stanceAnalysis,
        ISensorPlateVersion? sensorPlateVersion,
        ActivityEnum activity,
        Length studentFootLength,
        bool isLeftHanded)
    {
        if (sensorPlateVersion == null)
        {
            // we don't really support this sensor type, so don't attempt it.
            return Optional<IPhaseStanceAnalysisResult>.None;
        }
        
        // video review which syncs to a live sensor ins take ... so no bookmarks/detail.
        if (bookmarks.Count == 0)
        {
            Log.Analysis.Info("No stance available as there are no bookmarks/phases available");
            return Optional<IPhaseStanceAnalysisResult>.None;
        }
        
        // Check for activity-specific override
        var overrideStance = StanceHelper.GetActivityOverrideStance(
            sensorPlateVersion, 
            activity, 
            studentFootLength, 
            isLeftHanded);
        
        // DistinctBy keeps the first bookmark of each TypeID, so ToDictionary cannot throw on
        // duplicate keys. For example, three bookmarks with two distinct TypeIDs give two entries,
        // both mapped to the override.
        if (overrideStance != null)
        {
            Log.Analysis.Info($"Using override stance {overrideStance} for all {bookmarks.Count} bookmarks");
            
            // All bookmarks get the same static footprint
            var overrideDict = bookmarks.DistinctBy(b => b.TypeID).ToDictionary(
                b => b.TypeID, 
                b => overrideStance);
            
            return Optional.Some<IPhaseStanceAnalysisResult>(
                new PhaseStanceAnalysisResult(bookmarks, 
                    new ReadOnlyDictionary<Guid, IStanceSample>(overrideDict)));
        }
        
        // Normal stance calculation
        var validSamples = stanceAnalysis.Samples.Where(v => v.IsValid).ToList();
        var stances = new Dictionary<Guid, IStanceSample>();
        
        // With no valid samples the result is None rather than a result with an empty map.
        if (validSamples.Count == 0)
        {
            return Optional<IPhaseStanceAnalysisResult>.None;
        }
        
        // Bookmarks sharing a TypeID overwrite one another, so the last such bookmark decides that
        // entry. Matching compares tick values of sample and bookmark times.
        foreach (var current in bookmarks)
        {
            var nearest = validSamples.BinarySearchNearestBy(v => v.Time.Ticks, current.Time.Ticks);
            stances[current.TypeID] = nearest;
        }
        
        return Optional.Some<IPhaseStanceAnalysisResult>(new PhaseStanceAnalysisResult(bookmarks, 
            new ReadOnlyDictionary<Guid, IStanceSample>(stances)));
    }
}
