/*
 * Builds the live list of analysis entries shown during playback of a take analysis. The
 * constructor builds one Autofac container holding every concrete analysis entry class in the
 * assembly. Each time the analysis stream emits, a child lifetime scope is opened with that
 * analysis's parts registered, and every playback entry type named by the sport's protocol is
 * resolved from it. The resolved entries reach Entries only while they are enabled and either have
 * data or carry warnings. Dispose releases the list first and then the container.
 */
#nullable enable

using Autofac;
using DynamicData;
using DynamicData.Kernel;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Protocol;
using MelraLin.TimeLine;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Extensions.ObservableSelect;
using MelraLin.Utils.Extensions.ObservableSwitch;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Databox;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Protocol;
using TelnoRen.Model.UnitValue;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using System.Reactive.Linq;
using TelnoRen.Model.Interfaces.Analysis.Stance;
using Autofac.Builder;

namespace TelnoRen.Model.Analysis.Entries;

public sealed class AnalysisEntriesPlaybackModel : IAnalysisEntriesModel
{
    private readonly IObservable<TimeLineState> _playbackStateObs;
    private readonly IObservable<TimeSpan> _durationObs;
    private readonly ISchedulers _schedulers;
    private readonly ISettingsModel _settings;
    private bool _isDisposed;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IContainer _analysisEntriesContainer;
    private readonly FormatConfigFactory _formatConfigFactory;
    private readonly TelnoRen.Model.Interfaces.FeatureFlags.IFeatureFlagsModel _featureFlagsModel;
    private readonly TelnoRen.Model.Interfaces.Analysis.IAnalysisViewModeModel _viewModeModel;

    public AnalysisEntriesPlaybackModel(
        IObservable<Optional<ITakeAnalysis>> analysisObs,
        ViewPort viewPort,
        IObservable<TimeLineState> playbackStateObs,
        IObservable<TimeSpan> durationObs,
        ISchedulers schedulers,
        ISettingsModel settings,
        IUnitOfWork unitOfWork,
        FormatConfigFactory formatConfigFactory,
        TelnoRen.Model.Interfaces.FeatureFlags.IFeatureFlagsModel featureFlagsModel,
        TelnoRen.Model.Interfaces.Analysis.IAnalysisViewModeModel viewModeModel)
    {
        ViewPort = viewPort;
        _playbackStateObs = playbackStateObs ?? throw new ArgumentNullException(nameof(playbackStateObs));
        _durationObs = durationObs ?? throw new ArgumentNullException(nameof(durationObs));
        _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
        _formatConfigFactory = formatConfigFactory ?? throw new ArgumentNullException(nameof(formatConfigFactory));
        _featureFlagsModel = featureFlagsModel ?? throw new ArgumentNullException(nameof(featureFlagsModel));
        _viewModeModel = viewModeModel ?? throw new ArgumentNullException(nameof(viewModeModel));

        ContainerBuilder analysisEntryBuilder = new();

        // Types are registered both as themselves and as their interfaces, so any Type that a
        // protocol lists can later be resolved directly by CreateEntry.
        foreach (Type analysisEntryType in _cachedAnalysisEntryTypes.Value)
            analysisEntryBuilder.RegisterType(analysisEntryType).AsSelf().AsImplementedInterfaces();

        analysisEntryBuilder.RegisterInstance(schedulers);
        // The cast requires General to be a SettingsFile<GeneralSettings>; any other
        // implementation throws InvalidCastException here, in the constructor.
        analysisEntryBuilder.RegisterInstance(((SettingsFile<GeneralSettings>)_settings.General)
            .GetReactiveProperty<UnitSystemType>(v => v.Units));

        _analysisEntriesContainer = analysisEntryBuilder.Build(ContainerBuildOptions.None);

        // WithLatestFrom emits only when analysisObs emits, and only after the sport stream has
        // produced a value, so a sport change on its own does not rebuild the protocol. The tuple
        // holds a value only when both the analysis and its sport are present. Handedness is fixed
        // to Right.
        IObservable<Optional<(ITakeAnalysis, SportEnum, TelnoRen.Model.Protocol.Protocol)>> protocolObs =
            analysisObs.WithLatestFrom(
                analysisObs.SelectOpt(v => v.DataView.Sport).SwitchOpt(),
                (analysisOpt, sportOpt) => analysisOpt.Combine(sportOpt,
                    (analysis, sport) => (analysis, sport, ProtocolFactory.Create(
                        sport.ToProtocols(),
                        new AnalysisEntryMetaInfo(analysis),
                        Handedness.Right
                    ))));

        // The first DisposeMany disposes the removed records, releasing their share of the scope.
        // The second disposes the Ref around each resolved entry once that entry leaves the list.
        IObservable<IChangeSet<Ref<IAnalysisEntry>>> entriesObs = CreateAllowedEntriesFromProtocol(protocolObs)
            .DisposeMany()
            .Transform(CreateEntry)
            .DisposeMany();

        // The predicate is built per entry. For example, enabled with no data and 2 warnings
        // passes, but disabled always fails. A fault in one entry's predicate is logged and counts
        // as false, so that entry is hidden and the list keeps running.
        IObservable<IChangeSet<Ref<IAnalysisEntry>>> filteredEntriesObs =
            entriesObs.FilterOnObservableCopy(v => v.Value.IsEnabled
                .CombineLatest(v.Value.HasData, v.Value.Warnings.Warnings.CountChanged,
                    (enabled, hasData, warnings) => enabled && (hasData || warnings > 0))
                .DistinctUntilChanged()
                .Catch<bool, Exception>(e =>
                {
                    Log.Analysis.Error(e, "Failed to create analysis entry. IsEnabled or HasData has triggered an exception");

                    return Observable.Return(false);
                }), null, schedulers.Default)
            .Catch<IChangeSet<Ref<IAnalysisEntry>>, Exception>(e =>
            {
                // A fault in the list stream itself ends it without error, so Entries keeps its
                // last contents and gets no further changes.
                Log.Analysis.Error(e, "Exception creating entries");

                return Observable.Empty<IChangeSet<Ref<IAnalysisEntry>>>();
            });

        // AsObservableList subscribes at once, so protocol and entry creation start as soon as
        // analysisObs emits.
        Entries = filteredEntriesObs.AsObservableList();
    }

    /// <summary>
    /// Links one entry type to a shared reference to the lifetime scope it is resolved from. The
    /// guard makes a repeated Dispose do nothing.
    /// </summary>
    private sealed record TakeAnalysisWithAnalysisEntries(Type AnalysisEntryType, Ref<ILifetimeScope> LifeTimeScope) : IDisposable
    {
        private bool _isDisposed;

        public void Dispose()
        {
            if (_isDisposed)
                return;

            try
            {
                LifeTimeScope.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }
    }

    /// <summary>
    /// The reflection scan runs once per process and is shared by every instance. It keeps only
    /// concrete classes that implement IAnalysisEntry.
    /// </summary>
    private readonly static Lazy<Type[]> _cachedAnalysisEntryTypes = new(() =>
        typeof(AnalysisEntriesPlaybackModel).Assembly.GetTypes()
            .Where(t => t.IsAssignableTo<IAnalysisEntry>() && !t.IsAbstract && !t.IsInterface && t.IsClass)
            .ToArray());

    private IObservable<IChangeSet<TakeAnalysisWithAnalysisEntries>> CreateAllowedEntriesFromProtocol(
        IObservable<Optional<(ITakeAnalysis Analysis, SportEnum Sport,
            TelnoRen.Model.Protocol.Protocol Protocol)>> protocolObs
    ) => ObservableChangeSet.Create<TakeAnalysisWithAnalysisEntries>(s =>
        protocolObs
            .Synchronize()
            .SubCatchLog(x =>
            {
                Log.Analysis.Debug($"AnalysisEntriesModel[{ViewPort}]: Analysis changed: {x.ValueOrDefault()}");

                // A missing or already disposed analysis empties the list, and DisposeMany then
                // disposes the previous entries.
                if (!x.HasValue || x.Value.Analysis.IsDisposed)
                {
                    s.Clear();
                    return;
                }

                AnalysisEntryTypes protocolAnalysisEntryTypes = x.Value.Protocol.AnalysisEntryTypes;
                // The analysis is the scope tag. The analysis parts and the protocol's entry types
                // are registered only in this child scope, so each analysis gets its own set of
                // instances.
                Ref<ILifetimeScope> analysisScope =
                    _analysisEntriesContainer.BeginLifetimeScope(x.Value.Analysis, v =>
                    {
                        RegisterAnalysis(v, x.Value.Analysis);
                        v.RegisterInstance(protocolAnalysisEntryTypes);
                    }).Own();

                try
                {
                    // Every record takes its own Share of one scope; for example, three playback
                    // types give three records over a single scope.
                    TakeAnalysisWithAnalysisEntries[] newEntries = protocolAnalysisEntryTypes.Playback
                        .Select(t => new TakeAnalysisWithAnalysisEntries(t, analysisScope.Share()))
                        .ToArray();

                    // Clear and AddRange inside one Edit produce a single change set that replaces
                    // the whole list.
                    s.Edit(innerList =>
                    {
                        innerList.Clear();
                        innerList.AddRange(newEntries);
                    });
                }
                finally
                {
                    // The local reference is disposed even if the edit throws, so afterwards the
                    // scope is held only through the records' shares.
                    analysisScope.Dispose();
                }
            }));

    public IObservableList<Ref<IAnalysisEntry>> Entries { get; }

    private ViewPort ViewPort { get; }

    /// <summary>
    /// The flag is set in finally, so a second call returns at once even if the first disposal
    /// threw.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
            return;

        try
        {
            Entries.Dispose();

            _analysisEntriesContainer.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    private static Ref<IAnalysisEntry> CreateEntry(TakeAnalysisWithAnalysisEntries v)
    {
        // The type comes from the protocol's playback list and is resolved from that record's own
        // scope. The cast throws if the registered type does not implement IAnalysisEntry.
        IAnalysisEntry instance = (IAnalysisEntry)v.LifeTimeScope.Value.Resolve(v.AnalysisEntryType);

        // Own wraps the instance so that the DisposeMany after Transform can dispose it.
        return instance.Own<IAnalysisEntry>();
    }

    private void RegisterAnalysis(ContainerBuilder containerBuilder, ITakeAnalysis analysis)
    {
        // Note that the bookmarks model is registered twice below, once by its own type and once
        // as IBookmarksModel.
        IBookmarksModel bookmarksModel = analysis.Bookmarks;

        // The lambda reads ViewPort when the value is resolved, not when it is registered.
        containerBuilder
            .Register<ViewPort>(_ => ViewPort)
            .As<ViewPort>();

        // ExternallyOwned keeps Autofac from disposing these instances when the scope ends. The
        // analysis parts belong to the analysis, and the services belong to this model or its
        // caller.
        containerBuilder.RegisterInstance(analysis).ExternallyOwned();
        containerBuilder.RegisterInstance(analysis.DataView).ExternallyOwned();
        containerBuilder.RegisterInstance(analysis.Bookmarks).ExternallyOwned();
        containerBuilder.RegisterInstance<IPhaseStanceAnalysisPlayback>(analysis.PhaseStance).ExternallyOwned();
        containerBuilder.RegisterInstance<IGolfSwingAnalysis>(analysis.GolfSwing).ExternallyOwned();
        containerBuilder.RegisterInstance(analysis.Metrics).ExternallyOwned();
        containerBuilder.RegisterInstance(analysis.TorquePersonZAnalysis).ExternallyOwned();
        containerBuilder.RegisterInstance(analysis.PersonWeight).ExternallyOwned();
        containerBuilder.RegisterInstance(analysis.AngularMomentum).ExternallyOwned();
        containerBuilder.RegisterInstance(analysis.InitialCenterOfMass).ExternallyOwned();
        containerBuilder.RegisterInstance(analysis.VerticalVelocity).ExternallyOwned();
        containerBuilder.RegisterInstance(analysis.Stance).ExternallyOwned();
        containerBuilder.RegisterInstance(analysis.CenterOfPressure).ExternallyOwned();
        containerBuilder.RegisterInstance<IFrontalPlaneTorqueView>(analysis.FrontalPlaneTorqueView).ExternallyOwned();
        containerBuilder.RegisterInstance(analysis.PelviRa).ExternallyOwned();
        // The observables are registered under explicit interface types so entries can take
        // IObservable<ActivityEnum> or IObservable<SportEnum> directly in their constructors.
        containerBuilder.RegisterInstance<IObservable<ActivityEnum>>(analysis.DataView.Activity).ExternallyOwned();
        containerBuilder.RegisterInstance<IObservable<SportEnum>>(analysis.DataView.Sport).ExternallyOwned();
        containerBuilder.RegisterInstance<IBookmarksModel>(bookmarksModel).ExternallyOwned();
        containerBuilder.RegisterInstance(_settings).ExternallyOwned();
        containerBuilder.RegisterInstance<ISchedulers>(_schedulers).ExternallyOwned();
        containerBuilder.RegisterInstance(_unitOfWork).ExternallyOwned();

        // The playback state and duration streams are handed unchanged to every entry, so all
        // entries in a scope watch the same timeline.
        containerBuilder.RegisterInstance<IObservable<TimeLineState>>(_playbackStateObs).ExternallyOwned();
        containerBuilder.RegisterInstance(_durationObs).ExternallyOwned();
        containerBuilder.RegisterInstance(_formatConfigFactory).ExternallyOwned();
        containerBuilder.RegisterInstance(_featureFlagsModel).ExternallyOwned();
        containerBuilder.RegisterInstance(_viewModeModel).ExternallyOwned();
    }
}
