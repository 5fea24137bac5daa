/*
 * Exposes stance width per bookmark from a phase stance analysis as a key-metric data source. Each
 * analysis result is observed on the default scheduler and turned into either a
 * bookmark-to-quantity dictionary or an empty value with a message. The provider reports busy
 * while either its own subject or the analysis is busy.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData.Kernel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.DataSources;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Interfaces.Analysis.Stance;
using UnitsNet;

namespace TelnoRen.Model.Analysis.KeyMetrics.Providers
{
  public sealed class PhaseStanceMetricProvider : BaseMetricProvider
  {
    private readonly ISchedulers _schedulers;

    public PhaseStanceMetricProvider(IPhaseStanceAnalysisPlayback phaseStanceAnalysis, ISchedulers schedulers)
    {
      _schedulers = schedulers;
      // CombineLatest emits only after both inputs have produced a value. DistinctUntilChanged
      // drops repeats, so the inputs true, true, false come out as true, false.
      IsBusy = IsBusySubject.ObserveOn(schedulers.Default)
        .CombineLatest(phaseStanceAnalysis.IsBusy, (b1, b2) => b1 | b2)
        .DistinctUntilChanged();

      CreateDataSources(phaseStanceAnalysis);
    }

    public override string ProviderId => "PhaseStance";
    public override IObservable<bool> IsBusy { get; }

    private void CreateDataSources(IPhaseStanceAnalysisPlayback phaseStanceAnalysis)
    {
      var stanceWidthSource = new PointOfInterestDataSource("StanceWidth", phaseStanceAnalysis.PhaseStances.ObserveOn(_schedulers.Default).Select(GetBookmarkToStance));
      AddDataSource(stanceWidthSource);
    }

    private static DataSourceValue<ReadOnlyDictionary<Guid, IQuantity>> GetBookmarkToStance(Optional<IPhaseStanceAnalysisResult> opt)
    {
      // All returns true on an empty dictionary, so no bookmarks also gives the message. If at
      // least one width is set, entries with a null width are kept with a null quantity.
      if (!opt.HasValue || opt.Value.BookmarkToStance.All(pair => pair.Value.StanceWidth == null))
      {
        return new DataSourceValue<ReadOnlyDictionary<Guid, IQuantity>>(null, "No stance available. Please make sure bookmarks are set");
      }

      return new DataSourceValue<ReadOnlyDictionary<Guid, IQuantity>>(
        opt.Value.BookmarkToStance.ToDictionary(pair => pair.Key, pair => (IQuantity)pair.Value.StanceWidth).AsReadOnly());
    }
  }
}
