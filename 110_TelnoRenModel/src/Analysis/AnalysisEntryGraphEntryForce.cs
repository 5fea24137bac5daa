/*
 * Builds one force-plate graph entry from chains of observables. Sport, bookmarks and person
 * weight are combined into graph parameters for a single plate view. Statistics come from the left
 * raw values, and also from the right raw values when two plots are supported. Those statistics
 * are then recombined with the same three inputs to produce unit values for each plot. The chains
 * are only assembled here, and the supplied delegates run when something subscribes. GraphParams
 * is not shared, so each subscriber, including each values chain, makes its own tryGetGraphParams
 * calls.
 */
using System;
using System.Reactive.Linq;
using DynamicData.Kernel;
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
    public class AnalysisEntryGraphEntryForce : IAnalysisEntryGraphEntry
    {
        public AnalysisEntryGraphEntryForce(
            string name,
            IForcePlateViewBase fpView,
            TryCreateValue tryCreateValue,
            TryGetGraphParams tryGetGraphParams,
            bool supportsTwoPlots,
            IObservable<SportEnum> sportObs,
            IPersonWeightAnalysis personWeightObs,
            IBookmarksModel bookmarksModel,
            ISchedulers schedulers, bool isDefaultSelection = false)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));

            // CombineLatest waits until sport, bookmarks and weight have each emitted once, then
            // emits the triple on every change. DistinctUntilChanged drops a triple equal to the
            // previous one, so an unchanged sport does not recompute parameters.
            GraphParams = sportObs.CombineLatest(bookmarksModel.Bookmarks, personWeightObs.PersonWeight, (sport, bookmarks, personWeight) => (sport, bookmarks, personWeight))
                                  .ObserveLatestOn(AnalysisEntryBase.CombineDataThrottle, schedulers.Default)
                                  .DistinctUntilChanged()
                                  .Select(x => tryGetGraphParams(fpView, x.sport, x.bookmarks, x.personWeight));

            IObservable<Optional<GraphStats>> graphStatsLeft = GraphParams.SelectOpt(x => GraphStats.Create(x.RawValuesLeft));
            ValuesLeft = Dis(graphStatsLeft, true);


            Name = name;
            SupportsTwoPlots = supportsTwoPlots;
            IsDefaultSelection = isDefaultSelection;
            // Without two plots, the right side is a single None that then completes, so consumers
            // still receive a value.
            if (supportsTwoPlots)
            {
                IObservable<Optional<GraphStats>> graphStatsRight = GraphParams.SelectOpt(x => GraphStats.Create(x.RawValuesRight));
                ValuesRight = Dis(graphStatsRight, false);
            }
            else
                ValuesRight = Observable.Return(Optional<IUnitValue[]>.None);

            // This local function is declared after its callers. It recombines the statistics with
            // sport, bookmarks and weight, so tryCreateValue sees all four and runs again when any
            // of them changes. Absent statistics or weight are passed as their default.
            IObservable<Optional<IUnitValue[]>> Dis(IObservable<Optional<GraphStats>> graphStatsObs, bool isLeftPlot)
            {
                return graphStatsObs.CombineLatest(sportObs, bookmarksModel.Bookmarks, personWeightObs.PersonWeight, (graphStats, sport, bookmarks, personWeight) => 
                                                                                    (graphStats, sport, bookmarks, personWeight))
                                    .ObserveLatestOn(AnalysisEntryBase.CombineDataThrottle, schedulers.Default)
                                    .Select(x => tryCreateValue(isLeftPlot, x.sport, x.graphStats.ValueOrDefault(), x.bookmarks, x.personWeight.ValueOrDefault()));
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
