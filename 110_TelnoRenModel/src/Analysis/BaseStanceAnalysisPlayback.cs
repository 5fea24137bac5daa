/*
 * Works out the base stance for a recorded take and the current stance for live use. For playback,
 * bookmarks, sport and foot length are combined, and each change recomputes the stance. That
 * stance is taken from a sport override stance, or else the valid stance sample nearest the
 * sport's start-of-movement bookmark, or else a centered full-plate stance. Any failure becomes
 * None, and the latest value is replayed to new subscribers while at least one is attached. For
 * live use, one constructor builds the stance from synchronized front/back force samples and
 * handedness; the other builds it from the sport and the active student's foot length and
 * handedness.
 */
using DynamicData.Kernel;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using MelraLin.ObvaNex.Dto;
using MelraLin.Utils.Extensions;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Entities;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Services.Logging;
using System;
using System.Linq;
using System.Reactive.Linq;
using UnitsNet;

namespace TelnoRen.Model.Analysis
{
    public class BaseStanceAnalysisPlayback : IBaseStanceAnalysisPlayback
    {
        private bool _isDisposed;

        public BaseStanceAnalysisPlayback(IBookmarksModel bookmarksModel, ITakeDataView dataView, IStanceAnalysisPlayback stanceAnalysis)
        {
            if (bookmarksModel == null) throw new ArgumentNullException(nameof(bookmarksModel));
            if (dataView == null) throw new ArgumentNullException(nameof(dataView));

            // CombineLatest emits only after bookmarks, sport and foot length have each produced a
            // value, then again on any change of any of them.
            BaseStance = bookmarksModel
                .Bookmarks
                .CombineLatest(dataView.Sport, dataView.PersonFootLength, (b, sport, footLength) =>
                {
                    // A failed stance gives None for this emission only; later changes recompute
                    // it.
                    try
                    {
                        // Plate version and handedness are read from the data view at emission
                        // time, not observed, so a change to only those values does not trigger a
                        // new stance.
                        return CreateStance(b, stanceAnalysis, dataView.SensorPlateVersion, sport, footLength, dataView.IsLeftHanded);
                    }
                    catch (Exception e)
                    {
                        Log.Model.Warn(e, $"Failed to create StanceInfo");
                        return Optional<IStanceInfo>.None;
                    }
                })
                .DistinctUntilChanged()
                .Catch<Optional<IStanceInfo>, Exception>(e =>
                {
                    Log.Model.Warn(e, $"Failed to create StanceInfo");
                    return Observable.Return(Optional<IStanceInfo>.None);
                })
                .Replay(1)
                .RefCount();
        }

        public IObservable<Optional<IStanceInfo>> BaseStance { get; }

        /// <summary>
        /// Only records the disposed state; the BaseStance pipeline is torn down through RefCount
        /// when its subscribers unsubscribe.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;

            _isDisposed = true;
        }

        private static Optional<IStanceInfo> CreateStance(Bookmarks bookmarks, IStanceAnalysisPlayback stanceAnalysis, ISensorPlateVersion sensorPlateVersion, SportEnum sport, Length studentFootLength, bool isLeftHanded)
        {
            if (sensorPlateVersion == null) throw new ArgumentNullException(nameof(sensorPlateVersion));

            // A non-null override takes precedence over any recorded data, so the bookmark and
            // samples are not consulted at all in that case.
            var overrideStance = StanceHelper.GetSportOverrideStance(sensorPlateVersion, sport, studentFootLength, isLeftHanded);
            if (overrideStance != null)
            {
                Log.Analysis.Info($"Using override stance {overrideStance}");
                return Optional.Some<IStanceInfo>(overrideStance);
            }

            var bookmark = GetBeginningOfMovementBookmark(bookmarks, sport);
            // A missing bookmark gives None rather than the full-plate fallback, either because
            // the sport has no start-of-movement mapping or because the take lacks that bookmark.
            if (bookmark == null)
            {
                Log.Analysis.Info($"No start of movement bookmark found, returning no base stance");
                return Optional<IStanceInfo>.None;
            }

            // Invalid samples are dropped before searching, so the chosen stance is the nearest
            // valid one by time ticks, not necessarily the sample at the bookmark itself.
            var stances = stanceAnalysis.Samples.Where(v => v.IsValid).ToList();
            if (stances.Any())
            {
                var foundStance = stances.Any() ? stances.BinarySearchNearestBy(v => v.Time.Ticks, bookmark.Time.Ticks) : default;
                Log.Analysis.Info($"Found stance at start of movement bookmark");
                return Optional.Some<IStanceInfo>(foundStance);
            }

            // Reached only when a bookmark exists but no valid stance samples remain.
            Log.Analysis.Info($"Falling back to full force plate (centered) stance");
            return Optional.Some<IStanceInfo>(StanceHelper.GetFullForcePlateStance(sport, isLeftHanded, 30));
        }

        private static Bookmark GetBeginningOfMovementBookmark(Bookmarks bookmarks, SportEnum sport)
        {
            var info = GetBeginningOfMovementBookmarkInfo(sport);
            // Returns null both for sports without a mapped bookmark type and when the take has no
            // bookmark of that type.
            return info == null ? null : bookmarks.TryGetBookmarkFromTypeID(info.TypeID);
        }

        private static BookmarkInfo GetBeginningOfMovementBookmarkInfo(SportEnum sport)
        {
            // Only Golf, SkiJump and Baseball map to a start-of-movement bookmark; every other
            // sport yields null and so no base stance.
            switch (sport)
            {
                case SportEnum.Golf: return BookmarkPresets.GolfSwing.Preset3Point.StartOfTakeAway;
                case SportEnum.SkiJump: return BookmarkPresets.SkiJump.Preset3Point.StandstillBeforeJump;
                case SportEnum.Baseball: return BookmarkPresets.Baseball.Preset3Point.Load;
                default: return null;
            }
        }
    }

    public class CurrentStanceForceAnalysisLive : ICurrentStanceAnalysisLive
    {
        private readonly IObservable<Optional<IStanceInfo>> _currentStanceObs;

        /// <summary>
        /// Builds a stance from each synchronized pair of front and back force samples, using the
        /// plates named by the dual-plate version.
        /// </summary>
        public CurrentStanceForceAnalysisLive(DualForceSensorPlateVersion dualForceSensorPlateVersion, Program.DeviceLayoutSetting deviceLayoutSetting, IObservable<SynchronizedForceSamples> synchronizedForceData, IObservable<bool> isLeftHandedObs)
        {
            if (dualForceSensorPlateVersion == null) throw new ArgumentNullException(nameof(dualForceSensorPlateVersion));
            if (deviceLayoutSetting == null) throw new ArgumentNullException(nameof(deviceLayoutSetting));
            if (synchronizedForceData == null) throw new ArgumentNullException(nameof(synchronizedForceData));
            if (isLeftHandedObs == null) throw new ArgumentNullException(nameof(isLeftHandedObs));

            // Single throws if the layout holds zero or more than one force plate with the given
            // id, so construction fails on such a layout.
            var frontPlate = deviceLayoutSetting.ForcePlates.Single(v => v.LayoutDeviceId == dualForceSensorPlateVersion.LayoutFrontForcePlateId);
            var backPlate = deviceLayoutSetting.ForcePlates.Single(v => v.LayoutDeviceId == dualForceSensorPlateVersion.LayoutBackForcePlateId);
            var globalRect = deviceLayoutSetting.GetRectGlobal(dualForceSensorPlateVersion);
            // The negated center of the layout's global rectangle is passed as an offset to the
            // stance computation. A new stance is produced for every force sample once a
            // handedness value has arrived.
            _currentStanceObs = synchronizedForceData
                .CombineLatest(isLeftHandedObs, (result, isLeftHanded) => StanceAnalysisDualForce.StanceFromDualSample(result, frontPlate, backPlate, -globalRect.Center, isLeftHanded))
                .ToOptional();
        }

        public CurrentStanceForceAnalysisLive(ISensorPlateVersion sensorPlateVersion, ILicensedProductModel productModel, IActiveStudentService activeStudentService)
        {
            if (sensorPlateVersion == null) throw new ArgumentNullException(nameof(sensorPlateVersion));
            if (productModel == null) throw new ArgumentNullException(nameof(productModel));
            if (activeStudentService == null) throw new ArgumentNullException(nameof(activeStudentService));

            var sportObs = productModel.Sport;
            // Defer makes each subscription attach its own event handler and read ActiveStudent at
            // subscribe time. StartWith supplies the current student immediately so CombineLatest
            // can emit before any change. A null student or foot length gives a length of 0 mm.
            var footLengthObs = Observable.Defer(() => Observable
                .FromEvent<IStudentInfo>(h => activeStudentService.ActiveStudentChanged += h, h => activeStudentService.ActiveStudentChanged -= h)
                .StartWith(activeStudentService.ActiveStudent))
                .Select(v => Length.FromMillimeters(v?.FootLengthMm ?? 0));

            // Same student source as the foot length; a null student is treated as right-handed.
            var isLeftHandedObs = Observable.Defer(() => Observable
                .FromEvent<IStudentInfo>(h => activeStudentService.ActiveStudentChanged += h, h => activeStudentService.ActiveStudentChanged -= h)
                .StartWith(activeStudentService.ActiveStudent))
                .Select(v => v?.IsLeftHanded ?? false);

            _currentStanceObs = sportObs
                .CombineLatest(footLengthObs, isLeftHandedObs, (sport, footLength, isLeftHanded) => new
                {
                    sport,
                    footLength,
                    isLeftHanded
                })
                .Select(v => StanceHelper.GetSportOverrideStance(sensorPlateVersion, v.sport, v.footLength, v.isLeftHanded) ?? StanceHelper.GetFullForcePlateStance(v.sport, v.isLeftHanded, 30))
                .ToOptional();
        }

        public IObservable<Optional<IStanceInfo>> CurrentStance { get { return _currentStanceObs; } }
    }
}
