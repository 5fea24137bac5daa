/*
 * Publishes the take's base stance and recomputes it whenever the bookmarks, the sport or the
 * student's foot length change. Each combined emission goes through CreateStanceFromBookmarks.
 * With a pressure pad, that method picks a stance from the samples near the start-of-take-away
 * bookmark. Without a pressure pad, it uses a sport and foot-length override. Failures become
 * None, and the latest value is replayed to subscribers who arrive later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using DynamicData.Kernel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.FootPrints;
using TelnoRen.Model.Interfaces.Entities;
using TelnoRen.Services.Logging;

namespace TelnoRen.Model.Analysis
{
  public class BaseStanceAnalysis : IBaseStanceAnalysis, IDisposable
  {
    private bool _isDisposed;

    public BaseStanceAnalysis(IBookmarksModel bookmarksModel,
      ITakeDataView dataView)
    {
      if (bookmarksModel == null) throw new ArgumentNullException(nameof(bookmarksModel));
      if (dataView == null) throw new ArgumentNullException(nameof(dataView));

      // The version is read once here, so the one captured at construction is used for every later
      // recomputation.
      var sensorPlateVersion = dataView.SensorPlateVersion;

      // CombineLatest emits only once all three sources have produced a value, and then again
      // whenever any one of them changes; Replay(1) with RefCount shares one upstream subscription
      // and hands the latest stance to each new subscriber.
      this.BaseStance =
        bookmarksModel.Bookmarks
          .CombineLatest(dataView.Sport, dataView.PersonFootLength,
            (b, sport, footLength) =>
            {
              // A failed stance gives None for this emission only; later changes recompute it.
              try
              {
                return CreateStanceFromBookmarks(
                  b, dataView.PressurePad, sensorPlateVersion, sport, footLength);
              }
              catch (Exception e)
              {
                Log.Model.Warn(e, $"{nameof(TakeAnalysis)}.{nameof(TakeAnalysis)}(): Failed to create StanceInfo");
                return Optional<IStanceInfo>.None;
              }
            })
          .Catch((Exception e) =>
          {
            // This is reached only when a source stream itself errors, so the sequence ends with a
            // single None and stops updating.
            Log.Model.Warn(e, $"{nameof(TakeAnalysis)}.{nameof(TakeAnalysis)}(): Failed to create StanceInfo");
            return Observable.Return(Optional<IStanceInfo>.None);
          })
          .Replay(1)
          .RefCount();
    }

    public IObservable<Optional<IStanceInfo>> BaseStance { get; }

    #region Dispose

    public void Dispose()
    {
      if (_isDisposed) return;
      try
      {
      }
      finally
      {
        _isDisposed = true;
      }
    }

    #endregion

    /// <summary>
    /// Without a pressure pad, the stance comes only from the sport override, and a missing plate
    /// version or missing override gives None; with a pressure pad, only the start-of-take-away
    /// bookmark can give a stance, and without that bookmark the result is None.
    /// </summary>
    private static Optional<IStanceInfo> CreateStanceFromBookmarks(Bookmarks bookmarks,
      IPressurePadView pressurePadView, MelraLin.Collect.Core.SensorPlate.Versions.ISensorPlateVersion dataViewSensorPlateVersion,
      MelraLin.ObvaNex.Dto.SportEnum sport, UnitsNet.Length studentFootLength)
    {
      if (pressurePadView == null)
      {
        // try to create stance from sport and foot length
        var s = dataViewSensorPlateVersion == null
          ? null
          : StanceHelper.GetSportOverrideStance(dataViewSensorPlateVersion, sport, studentFootLength);
        return s != null ? Optional.Some(s) : Optional.None<IStanceInfo>();
      }

      // we have pressure pad data
      var bkStartOfTakeAway = bookmarks.StartOfTakeAway;
      if (bkStartOfTakeAway != null)
      {
        // Samples that carry no stance are dropped before the nearest-time search.
        var stance = TryFindNearestValidStance(pressurePadView.Samples.Where(v => v.Stance != null).Select(v => v.Stance),
          bkStartOfTakeAway.Time);
        return Optional.Some(stance);
      }

      return Optional.None<IStanceInfo>();
    }

    private static IStanceInfo TryFindNearestValidStance(
      IEnumerable<StanceInfoPressure> samples, TimeSpan targetTime)
    {
      // Samples are sorted by absolute tick distance to the target time and the first valid one is
      // taken, so an invalid sample does not block a valid one; for example, with a target of 5s,
      // an invalid sample at 5.1s and a valid one at 4.8s, the result is 4.8s, and the result is
      // null when no sample is valid.
      return samples.OrderBy(s => Math.Abs(s.Time.Ticks - targetTime.Ticks))
        .FirstOrDefault(s => s.IsValid);
    }
  }
}
