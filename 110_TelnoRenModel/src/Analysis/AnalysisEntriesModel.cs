/*
 * Turns a stream of optional take analyses into a live list of analysis entries, one for each
 * playback entry type listed by the protocol built from the analysis's sport. The constructor
 * pairs each analysis with its sport value and a protocol, then feeds a change set of (analysis,
 * entry type) pairs that is cleared and refilled on every emission. Each pair becomes an entry
 * through CreateEntry, is wrapped with a cancellation token source, is dropped if null, is
 * disposed when removed, and stays visible in Entries only while its HasData stream reports true.
 * Dispose tears down the resulting list.
 */
using DynamicData;
using DynamicData.Binding;
using DynamicData.Kernel;
using DynamicData.PLinq;
using MelraLin.MotionCatalyst.DomainModel.Protocol;
using MelraLin.ObvaNex.Dto;
using MelraLin.Utils.Extensions.ObservableSelect;
using MelraLin.Utils.NetFx.Extensions;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Analysis.DataViews;
using TelnoRen.Model.Analysis.Entries;
using TelnoRen.Model.Databox;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Model.Protocol;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Protocol;

namespace TelnoRen.Model.Analysis
{
	public class AnalysisEntriesModel : IAnalysisEntriesModel
	{
		readonly CompositeDisposable _cds = new CompositeDisposable();
		readonly object _lockObject = new object();
        private readonly ISettingsModel _settings;
        private bool _isDisposed;
        private readonly IDbRepository _dbRepository;

        public AnalysisEntriesModel(IObservable<Optional<TakeAnalysis>> analysisObs,
            string name,
            ISchedulers schedulers,
            ISettingsModel settings,
            IDbRepository dbRepository)
        {
            // schedulers is not stored; the transform closure captures it and passes it to
            // CreateEntry for every entry.
            if (schedulers == null) throw new ArgumentNullException(nameof(schedulers));
            Name = name ?? throw new ArgumentNullException(nameof(name));
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            _dbRepository = dbRepository ?? throw new ArgumentNullException(nameof(dbRepository));
            // Pairs each analysis with the value of its data view's sport, so the protocol below
            // can be picked from that sport.
            var analysisWithSportObservable = analysisObs.SelectOpt(x => x.DataView.Sport.Select(v => (Analysis: x, Sport: v)));

            // Only the protocol's AnalysisEntryTypes.Playback list is used below; handedness is
            // always the enum's default here.
            var analysisWithSportAndProtocol = analysisWithSportObservable.SelectOpt(
                v => (Analysis: v, Protocol: ProtocolFactory.Create(v.Sport.ToProtocols(), new AnalysisEntryMetaInfo(v.Analysis), default(Handedness)))
            );
            var observableChangeSet = ObservableChangeSet.Create<(TakeAnalysis, Type)>(
                l => analysisWithSportAndProtocol.SubCatchLog(x => {
                    Log.Model.Debug($"AnalysisEntriesModel[{this.Name}]: Analysis changed: {x.ValueOrDefault()}");

                    // With no analysis, or an analysis that is already disposed, the list is only
                    // emptied, so entries for a stale take are removed and disposed further down
                    // the pipeline.
                    if (!x.HasValue || x.Value.Analysis.Analysis.IsDisposed)
                    {
                        l.Clear();
                        return;
                    }
                    // Clearing before AddRange replaces every pair on each new analysis, so all
                    // entries are rebuilt even when the type list is unchanged.
                    l.Clear();
                    l.AddRange(x.Value.Protocol.AnalysisEntryTypes.Playback.Select(v => (x.Value.Analysis.Analysis, v)));
                })
            );
            // Keys are the pair's hash code, so a type listed twice for the same analysis yields
            // equal tuples and one shared key. Creation runs in parallel, null entries from
            // unsupported types or missing data are filtered out, and removed items are disposed
            // under _lockObject before being turned into AnalysisEntryWithToken values.
            var entriesTransform = observableChangeSet
                .AddKey(v => v.GetHashCode())
                .TransformWithLock(v =>
                {
                    // Each entry gets its own token source, carried alongside it through the
                    // removal and disposal stages.
                    var cts = new CancellationTokenSource();
                    return new AnalysisEntryWithTokenSource(CreateEntry(v.Item1, v.Item2, schedulers), cts);
                }, option: new ParallelisationOptions(ParallelType.Parallelise), lockObject: v => v)
                .Filter(v => v.AnalysisEntry != null)
                .RemoveKey()
                .DisposeManyWithLockAndToken(t => _lockObject)
                .Transform(v => v.CreateAnalysisEntryWithToken());

           
            Func<AnalysisEntryWithToken, IObservable<bool>> filterHasData = v => v.AnalysisEntry.HasData;



            // An entry appears only while its HasData last emitted true. If any stage throws, the
            // error is logged and the stream ends empty, so Entries keeps its current items but
            // receives no further changes.
            Entries = entriesTransform
                .FilterOnObservable(filterHasData)
                .Catch<IChangeSet<AnalysisEntryWithToken>, Exception>(e =>
                {
                    Log.Model.Error(e, "Exception creating entries");
                    return Observable.Empty<IChangeSet<AnalysisEntryWithToken>>();
                })
                .AsObservableList();
        }
        
        public IObservableList<AnalysisEntryWithToken> Entries { get; }

        private string Name { get; }

        /// <summary>
        /// _isDisposed is set in finally, so a second call returns at once even if the first
        /// disposal threw.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed) return;

            try
            {
                _cds.Dispose();
                Entries.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Maps an entry type to a constructed entry, feeding each constructor the parts of the
        /// analysis it needs. Returns null for any type not handled below or when the data that
        /// type needs is missing; the pipeline filters these nulls out.
        /// </summary>
        private IAnalysisEntry CreateEntry(TakeAnalysis analysis, Type entryType, ISchedulers schedulers)
        {
            if (analysis == null) throw new ArgumentNullException(nameof(analysis));
            if (schedulers == null) throw new ArgumentNullException(nameof(schedulers));

            var bookmarks = analysis.Bookmarks;
            var sport = analysis.DataView.Sport;
            var playCoupleDataView = analysis.DataView;
            var verticalVelocity = analysis.VerticalVelocity;

            if (entryType == typeof(AnalysisEntryGraphAngMom))
            {
                return new AnalysisEntryGraphAngMom(analysis.PersonWeight, analysis.AngularMomentum, analysis.InitialCenterOfMass, sport, bookmarks, schedulers);
            }

            if (entryType == typeof(AnalysisEntryGraphCoPX))
            {
                return new AnalysisEntryGraphCoPX(analysis.CenterOfPressure, analysis.PersonWeight, sport, bookmarks, schedulers);
            }

            if (entryType == typeof(AnalysisEntryGraphCoPY))
            {
                return new AnalysisEntryGraphCoPY(analysis.CenterOfPressure, analysis.PersonWeight, sport, bookmarks, schedulers);
            }

            if (entryType == typeof(AnalysisEntryGraphCoPVelocityX))
            {
                return new AnalysisEntryGraphCoPVelocityX(sport, analysis.PersonWeight, bookmarks, analysis.CenterOfPressure, schedulers);
            }

            if (entryType == typeof(AnalysisEntryGraphForceX))
            {
                return new AnalysisEntryGraphForceX(playCoupleDataView.ForceWithLayout, analysis.PersonWeight, sport, bookmarks, schedulers, analysis.TorbetroForceAnalysis);
            }

            if (entryType == typeof(AnalysisEntryGraphForceY))
            {
                return new AnalysisEntryGraphForceY(playCoupleDataView.ForceWithLayout, analysis.PersonWeight, sport, bookmarks, schedulers, analysis.TorbetroForceAnalysis);
            }

            if (entryType == typeof(AnalysisEntryGraphForceZ))
            {
                return new AnalysisEntryGraphForceZ(playCoupleDataView.ForceWithLayout, analysis.PersonWeight, sport, bookmarks, schedulers, analysis.TorbetroForceAnalysis);
            }
            if (entryType == typeof(AnalysisEntryGraphTorqueZ))
            {
                return new AnalysisEntryGraphTorqueZ(playCoupleDataView.ForceWithLayout, analysis.PersonWeight, sport, bookmarks, schedulers, analysis.TorbetroForceAnalysis);
            }

            if (entryType == typeof(AnalysisEntryGraphVerticalVelocity))
            {
                return new AnalysisEntryGraphVerticalVelocity(verticalVelocity, analysis.PersonWeight, sport, bookmarks, schedulers, this._settings.General.Units);
            }

            // Computed once because the pressure-based vertical force entry depends on whether
            // force data exists.
            var hasForceData = playCoupleDataView.ForceWithLayout.Any();

            // Example: a pad detected as BP3 with no force data gives a pressure-based entry; the
            // same pad with force data, a pad of another version, or no pad at all gives null.
            if (entryType == typeof(AnalysisEntryGraphVerticalForceByPressure))
            {
                if (playCoupleDataView.PressurePad != null)
                {
                    var plateVersion = Collect.BalancePlateVersionDetector.DetectBalancePlateVersion(playCoupleDataView.PressurePad.DeviceIdentifier, playCoupleDataView.SensorPlateVersion.PressurePad);
                    if (plateVersion == Collect.BalancePlateVersionEnum.BP3 || plateVersion == Collect.BalancePlateVersionEnum.BP3s || plateVersion == Collect.BalancePlateVersionEnum.BP3XL)
                    {
                        if (!hasForceData) //don't create if force available
                            return new AnalysisEntryGraphVerticalForceByPressure(playCoupleDataView, sport, bookmarks, schedulers);
                    }
                }

                return null;
            }
            if (entryType == typeof(AnalysisEntryLaunchMonitor))
            {
                // Without launch monitor data there is nothing to show, so no entry is made.
                if (playCoupleDataView.LaunchMonitor == null) return null;
                return new AnalysisEntryLaunchMonitor(playCoupleDataView.LaunchMonitor, bookmarks);
            }
            if (entryType == typeof(AnalysisEntryPressureAndStance))
            { 
                return new AnalysisEntryPressureAndStance(analysis, bookmarks, playCoupleDataView.DeviceLayout);
            }
            if (entryType == typeof(AnalysisEntryGolfSwingDynamics))
            {
                return new AnalysisEntryGolfSwingDynamics(analysis.GolfSwing);
            }
            if (entryType == typeof(AnalysisEntryComments))
            {
                return new AnalysisEntryComments(analysis, _dbRepository, schedulers);
            }
            // Any other type yields null and is dropped by the Filter step.
            return null;
        }
    }
}
