/*
 * Turns one stream of optional take analyses into shared streams of its parts: bookmarks, stance,
 * swing facts, swing phases and centre of pressure. The constructor projects each part from the
 * source and wraps it in Replay(1).RefCount(). Subscribers then share one upstream subscription,
 * and late ones first get the latest value. Logging subscriptions made in the constructor keep the
 * source and bookmarks connected until Dispose.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData.Kernel;
using MelraLin.Collect.Core.ForcePlate;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.FootPrints;
using MelraLin.Utils.Extensions.ObservableSelect;
using MelraLin.Utils.Extensions;
using TelnoRen.Services.Logging;

namespace TelnoRen.Model.Analysis
{
    public class AnalysisAggregate : IDisposable
    {
        private readonly CompositeDisposable _cds = new CompositeDisposable();
        
        public AnalysisAggregate(IObservable<Optional<TakeAnalysis>> obs, string name)
        {
            Analysis              = obs ?? throw new ArgumentNullException(nameof(obs));
            Name                  = name ?? throw new ArgumentNullException(nameof(name));
            // When no analysis is present, Bookmarks emits default(Bookmarks) instead of an empty
            // Optional. GolfSwingPhases below likewise falls back to phases built from that
            // default.
            Bookmarks             = obs.SelectOpt(a=>a.Bookmarks.Bookmarks).ValueOr(default(Interfaces.Analysis.Bookmarks)).Replay(1).RefCount();
            BaseStance            = obs.SelectOpt(a => a.BaseStance).Replay(1).RefCount();
            // The selector yields an observable of SwingFacts changes, so this stream follows
            // updates to that property, not only replacements of the analysis.
            SwingFacts            = obs.SelectOpt(a => a.WhenAnyValue(v => v.SwingFacts)).Replay(1).RefCount();
            GolfSwingPhases       = obs.SelectOpt(a => a.GolfSwingPhases).ValueOr(new GolfSwingPhases(default(Interfaces.Analysis.Bookmarks))).Replay(1).RefCount();
            CenterOfPressure      = obs.SelectOpt(a => a.CenterOfPressureView).Replay(1).RefCount();

            _cds.Add(obs.Do(x=>Log.Model.Debug($"AnalysisAggregate[{Name}]: Analysis changed: {x}")).Subscribe());
            _cds.Add(Bookmarks.Do(x=>Log.Model.Debug($"AnalysisAggregate[{Name}]: Bookmarks changed: {x}")).Subscribe());
        }

        public IObservable<Optional<ICenterOfPressureView>> CenterOfPressure { get; }

        public IObservable<Optional<IStanceInfo>> BaseStance { get; }

        /// <summary>
        /// Built on Observable.Empty, so its streams complete without emitting a value.
        /// </summary>
        public static AnalysisAggregate Empty { get; } = new AnalysisAggregate(Observable.Empty<Optional<TakeAnalysis>>(), "Empty");

        public IObservable<Optional<TakeAnalysis>> Analysis { get; }

        public string Name { get; }

        public IObservable<Bookmarks> Bookmarks { get; }

        public IObservable<Optional<SwingFacts>> SwingFacts { get; }

        public IObservable<GolfSwingPhases> GolfSwingPhases { get; }

        /// <summary>
        /// Unlike the properties, this is not replayed: each subscription subscribes to Analysis
        /// separately.
        /// </summary>
        public IObservable<Optional<T>> Get<T>(Func<TakeAnalysis, T> selector)  where T : class
        {
            return Analysis.SelectOpt(selector);
        }

        public void Dispose()
        {
            _cds.Dispose();
        }
    }
}
