/*
 * Publishes the base stance as an observable that is recomputed whenever the bookmark list, the
 * view's activity or the person's foot length changes. CreateStance picks the result in order: an
 * activity override stance, then the valid stance sample nearest the beginning-of-movement
 * bookmark, then a full force-plate stance. It yields None when no such bookmark exists.
 * Exceptions thrown while building a stance are logged and become None. An error from the source
 * streams becomes one final None, after which the stream completes.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using DynamicData.Kernel;
using MelraLin.DomainModel.Core;
using MelraLin.Utils.Extensions;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Entities;
using UnitsNet;
using Bookmark = MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks.Bookmark;

namespace TelnoRen.Model.Analysis.Stance
{
    /// <summary>
    /// Model for derived the base stance based on active bookmarks
    /// </summary>
    public sealed class BaseStanceAnalysisPlayback : MelraLin.MotionCatalyst.DomainModel.Analysis.IBaseStanceAnalysisPlayback
    {
        /// <summary>
        /// Lets Dispose return early on repeat calls; no other member reads it.
        /// </summary>
        private bool _isDisposed;

        public BaseStanceAnalysisPlayback(IBookmarksModel bookmarksModel, ITakeDataView dataView, IStanceAnalysisPlayback stanceAnalysis)
        {
            if (bookmarksModel is null)
                { throw new ArgumentNullException(nameof(bookmarksModel)); }

            if (dataView is null)
                { throw new ArgumentNullException(nameof(dataView)); }

            // CombineLatest emits only after all three sources have produced a value, then again
            // on every change to any of them. SensorPlateVersion and IsLeftHanded are read at that
            // moment rather than observed, so a change to either alone triggers no recomputation.
            // DistinctUntilChanged then drops results equal to the previous one.
            BaseStance = bookmarksModel.Bookmarks
                                       .CombineLatest(dataView.Activity, dataView.PersonFootLength,
                                                      (b, activity, footLength) =>
                                                          {
                                                              // The stanceAnalysis argument is
                                                              // not null-checked; a null here
                                                              // throws inside the projection
                                                              // and is caught below: a logged
                                                              // warning and a None stance.
                                                              try
                                                              {
                                                                  return CreateStance(b,
                                                                                      stanceAnalysis,
                                                                                      dataView.SensorPlateVersion,
                                                                                      activity,
                                                                                      footLength,
                                                                                      dataView.IsLeftHanded);
                                                              }
                                                              catch (Exception e)
                                                              {
                                                                  Log.Model.Warn(e, "Failed to create StanceInfo");
                                                                  return Optional<IStanceInfo>.None();
                                                              }
                                                          })
                                       .DistinctUntilChanged()
                                       .Catch<Optional<IStanceInfo>, Exception>(e =>
                                                                                    {
                                                                                        // This Catch handles errors raised by the source
                                                                                        // observables themselves, which the try block inside
                                                                                        // the projection never sees.
                                                                                        Log.Model
                                                                                           .Warn(e,
                                                                                               "Failed to create StanceInfo");

                                                                                        // The sequence completes after this single None, so
                                                                                        // this instance publishes no further stance updates.
                                                                                        return Observable
                                                                                           .Return(
                                                                                               Optional<IStanceInfo>
                                                                                                  .None());
                                                                                    }
                                                                               )
                                       .Replay(1)
                                       .RefCount();
        }

        /// <summary>
        /// Replay(1).RefCount() shares one subscription to the sources among all subscribers. It
        /// connects on the first subscribe, disconnects when the last one leaves, and replays the
        /// latest stance to anyone who subscribes later.
        /// </summary>
        public IObservable<Optional<IStanceInfo>> BaseStance { get; }

        public void Dispose()
        {
            if (_isDisposed)
                { return; }

            try
            {

            }
            finally
            {
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Throws when sensorPlateVersion is null; the caller's catch turns that into a logged
        /// None.
        /// </summary>
        private static Optional<IStanceInfo> CreateStance(BookmarkList bookmarks,
                                                          IStanceAnalysisPlayback stanceAnalysis,
                                                          ISensorPlateVersion sensorPlateVersion,
                                                          ActivityEnum activity,
                                                          Length studentFootLength,
                                                          bool isLeftHanded)
        {
            if (sensorPlateVersion is null)
                { throw new ArgumentNullException(nameof(sensorPlateVersion)); }

            IStanceInfo? overrideStance = StanceHelper.GetActivityOverrideStance(sensorPlateVersion,
                                                                                 activity,
                                                                                 studentFootLength,
                                                                                 isLeftHanded);

            // An override, when StanceHelper returns one for this plate, activity, foot length and
            // handedness, takes priority over any bookmark or sample.
            if (overrideStance is not null)
            {
                Log.Analysis.Info($"Using override stance {overrideStance}");
                return Optional<IStanceInfo>.Some(overrideStance);
            }

            var bob = GetBeginningOfMovementBookmark(bookmarks, activity);
            // Without the bookmark there is no time to search near. None is returned even if valid
            // samples exist, and the full force-plate fallback is not reached.
            if (bob is null)
            {
                Log.Analysis.Info("No start of movement bookmark found, returning no base stance");
                return Optional<IStanceInfo>.None();
            }

            // Only valid samples are searched, so the match found may lie well away from the
            // bookmark time.
            var validStances = stanceAnalysis.Samples.Where(v => v.IsValid).ToList();
            if (validStances.Any())
            {
                // The match is made on Time.Ticks against the bookmark's ticks. A binary search
                // requires the valid samples to be in ascending Time order.
                var stance = validStances.BinarySearchNearestBy(v => v.Time.Ticks, bob.Time.Ticks);
                Log.Analysis.Info("Found stance at start of movement bookmark");
                return Optional<IStanceInfo>.Some(stance);
            }

            // Reached only when the bookmark exists but no stance sample is valid. The 30d is
            // passed to GetFullForcePlateStance as given.
            Log.Analysis.Info("Falling back to full force plate (centered) stance");
            return Optional<IStanceInfo>.Some(StanceHelper.GetFullForcePlateStance(activity, isLeftHanded, 30d));
        }

        /// <summary>
        /// Returns null when the activity's preset defines no beginning-of-movement bookmark, or
        /// when the list holds no bookmark of that preset's TypeID.
        /// </summary>
        private static Bookmark? GetBeginningOfMovementBookmark(BookmarkList bookmarks, ActivityEnum activity)
        {
            var bookmarkPreset = BookmarkPresets.GetPresetForActivity(activity);
            var beginningOfMovementPreset = bookmarkPreset.GetBeginningOfMovementBookmark();

            if (beginningOfMovementPreset is null)
                { return null; }

            return bookmarks.TryGetBookmarkFromTypeID(beginningOfMovementPreset.TypeID);
        }
    }
}
