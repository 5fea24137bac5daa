/*
 * Builds the same pipeline as the single-plate graph entry, but queries a Torbetro force analysis
 * instead of one plate view. A handedness flag derived from the plate views is passed to
 * tryGetGraphParams. Graph parameters and each values chain are shared through
 * Replay(1).RefCount(). Both plots' statistics therefore use one subscription to the inputs and
 * one tryGetGraphParams call per change. A subscriber that arrives late gets the latest result at
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using DynamicData.Kernel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.Force;
using MelraLin.ObvaNex.Dto;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Extensions.ObservableSelect;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Analysis.DataViews;
using TelnoRen.Model.Interfaces.Analysis;
using UnitsNet;
using IUnitValue = MelraLin.MotionCatalyst.DomainModel.Analysis.IUnitValue;

namespace TelnoRen.Model.Analysis
{
    public class AnalysisEntryGraphEntryForceTorbetro : IAnalysisEntryGraphEntry
    {
        public AnalysisEntryGraphEntryForceTorbetro(
            string name,
            ITorbetroForceAnalysis forceAnalysis,
            TryCreateValue tryCreateValue,
            TryGetGraphParamsTorbetroAnalysis tryGetGraphParams,
            bool supportsTwoPlots,
            IObservable<SportEnum> sportObs,
            IPersonWeightAnalysis personWeightObs,
            IBookmarksModel bookmarksModel,
            ISchedulers schedulers,
            IReadOnlyCollection<IForcePlateView> forcePlateViews,
            bool isDefaultSelection = false)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));

            // Evaluated once at construction, so later changes to the views are not seen. It is
            // true only when every view is left-handed, so one right-handed view makes it false.
            // An empty collection yields true, and a null collection throws from All.
            bool isLeftHanded = forcePlateViews.All(f => f.IsLeftHanded);

            // The triple passes only once sport, bookmarks and weight have all emitted, and
            // identical consecutive triples are dropped before the analysis is queried.
            GraphParams = sportObs.CombineLatest(bookmarksModel.Bookmarks, personWeightObs.PersonWeight, (sport, bookmarks, personWeight) => (sport, bookmarks, personWeight))
                                  .ObserveLatestOn(AnalysisEntryBase.CombineDataThrottle, schedulers.Default)
                                  .DistinctUntilChanged()
                                  .Select(x => tryGetGraphParams(forceAnalysis, x.sport, x.bookmarks, x.personWeight, isLeftHanded)).Replay(1).RefCount();

            IObservable<Optional<GraphStats>> graphStatsLeft = GraphParams.SelectOpt(x => GraphStats.Create(x.RawValuesLeft));
            ValuesLeft = Dis(graphStatsLeft, true);


            Name = name;
            SupportsTwoPlots = supportsTwoPlots;
            IsDefaultSelection = isDefaultSelection;
            // Without two plots, the right side is a single None, so internally only the left
            // values chain subscribes to the shared GraphParams.
            if (supportsTwoPlots)
            {
                IObservable<Optional<GraphStats>> graphStatsRight = GraphParams.SelectOpt(x => GraphStats.Create(x.RawValuesRight));
                ValuesRight = Dis(graphStatsRight, false);
            }
            else
                ValuesRight = Observable.Return(Optional<IUnitValue[]>.None);

            IObservable<Optional<IUnitValue[]>> Dis(IObservable<Optional<GraphStats>> graphStatsObs, bool isLeftPlot)
            {
                // Each emission pairs the latest statistics with the current sport, bookmarks and
                // weight. Missing statistics or weight reach tryCreateValue as defaults. Replay(1)
                // lets every consumer of the plot values receive the last computed array without
                // recalculating it.
                return graphStatsObs.CombineLatest(sportObs, bookmarksModel.Bookmarks, personWeightObs.PersonWeight, (graphStats, sport, bookmarks, personWeight) => 
                                                                                    (graphStats, sport, bookmarks, personWeight))
                                    .ObserveLatestOn(AnalysisEntryBase.CombineDataThrottle, schedulers.Default)
                                    .Select(x => tryCreateValue(isLeftPlot, x.sport, x.graphStats.ValueOrDefault(), x.bookmarks, x.personWeight.ValueOrDefault()))
                                    .Replay(1).RefCount();
            }
        }

        public IObservable<Optional<GraphParams>> GraphParams { get; }
        public string Name { get; }
        public bool SupportsTwoPlots { get; }
        public IObservable<Optional<IUnitValue[]>> ValuesLeft { get; }
        public IObservable<Optional<IUnitValue[]>> ValuesRight { get; }
        public bool IsDefaultSelection { get; }
    }
}
