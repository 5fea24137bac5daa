/*
 * Produces a stream of bookmark analysis results that is rebuilt whenever the selected sport or
 * the person's weight changes. Each sport/weight pair becomes a deferred one-value observable that
 * picks an analysis for that sport. That observable is mapped through RunAnalysis on the default
 * scheduler and flattened with Switch, so only the newest pair's result reaches subscribers.
 * Exceptions from creating or running an analysis are logged and dropped for that pair, and
 * subscribers get None before any result arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using DynamicData.Kernel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.Force;
using MelraLin.ObvaNex.Dto;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Extensions.ObservableSelect;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Interfaces.Analysis;
using UnitsNet;

namespace TelnoRen.Model.Analysis
{
    using MelraLin.Collect.Core.DeviceLayout;
    using Services.Logging;

    public class SportBookmarkAnalysisFactory : ISportBookmarkAnalysisFactory
    {
        private readonly ITakeDataView _dataView;
        private readonly ITorbetroForceAnalysis _torbetroForceAnalysis;

        public SportBookmarkAnalysisFactory(
            ITakeDataView dataView,
            IPersonWeightAnalysis personWeightAnalysis,
            ITorbetroForceAnalysis torbetroForceAnalysis,
            ISchedulers schedulers
        )
        {
            // The weight analysis is needed only to build the pipeline below, so it is checked
            // here but not kept in a field.
            if (personWeightAnalysis == null) throw new ArgumentNullException(nameof(personWeightAnalysis));

            _dataView = dataView ?? throw new ArgumentNullException(nameof(dataView));
            _torbetroForceAnalysis = torbetroForceAnalysis ?? throw new ArgumentNullException(nameof(torbetroForceAnalysis));

            // Defer postpones CreateAnalysisForSport until Switch subscribes to the inner
            // observable, which happens after ObserveOn, so analysis constructors run on the
            // default scheduler and anything they throw lands inside the inner sequence where
            // Catch sees it. Without Defer, the exception would be thrown in the CombineLatest
            // selector and end the whole stream. Publish().RefCount() shares one subscription to
            // the sport and weight sources.
            AnalysedBookmarks =
                dataView.Sport
                        .CombineLatest(
                             personWeightAnalysis.PersonWeight,
                             (sport, weight) => Observable.Defer(() => Observable.Return(this.CreateAnalysisForSport(sport, weight)))
                         )
                        .Publish()
                        .RefCount()
                        .ObserveOn(schedulers.Default)
                        .Select(
                             analysis => analysis
                                        .SelectOpt(
                                             v => v.RunAnalysis()
                                         )
                                        .Catch<Optional<IReadOnlyCollection<AnalysedBookmark>>, Exception>(e =>
                                         {
                                             // Returning Empty completes only this pair's inner
                                             // sequence without a value, so subscribers keep the
                                             // last result until sport or weight changes again.
                                             Log.Model.Warn(e, "Exception when creating bookmarks");

                                             return Observable.Empty<Optional<IReadOnlyCollection<AnalysedBookmark>>>();
                                         })
                         )
                        .Switch()
                        .StartWith(Optional<IReadOnlyCollection<AnalysedBookmark>>.None)
                        .CastToNonBlocking();
        }

        public INonBlockingObservable<Optional<IReadOnlyCollection<AnalysedBookmark>>> AnalysedBookmarks { get; }

        /// <summary>
        /// Both supported sports need a known weight; an unknown weight, or any sport other than
        /// Baseball or SkiJumping, gives None.
        /// </summary>
        private Optional<IBookmarksAnalysis> CreateAnalysisForSport(SportEnum sport, Optional<Mass> personWeight)
        {
            switch (sport)
            {
                case SportEnum.Baseball:
                {
                    if (!personWeight.HasValue) return Optional<IBookmarksAnalysis>.None;

                    return new BookmarksAnalysisBaseball(
                        _dataView.ForceWithLayout,
                        _dataView.LaunchMonitor,
                        _dataView.DeviceLayout,
                        personWeight.Value,
                        _torbetroForceAnalysis,
                        _dataView.SensorPlateVersion
                    );
                }

                case SportEnum.SkiJumping:
                {
                    if (!personWeight.HasValue) return Optional<IBookmarksAnalysis>.None;

                    // Ski jumping takes ForceWithLayout reduced with Single() plus the weight,
                    // while baseball is given the whole ForceWithLayout together with launch
                    // monitor, layout, plate version and the force analysis.
                    return new BookmarksAnalysisSkiJump(
                        _dataView.ForceWithLayout.Single(),
                        personWeight.Value
                    );
                }
            }

            return Optional<IBookmarksAnalysis>.None;
        }
    }
}
