/*
 * Builds the list of analysis entries shown during playback from a stream of optional take
 * analyses. For each new analysis, it pairs the analysis with its sport, builds a protocol, and
 * opens a child Autofac scope holding that analysis's data. It then turns each playback entry type
 * of the protocol into one list item. Each item resolves an entry from the scope, and only entries
 * whose HasData is currently true reach Entries. Items removed on the next analysis are disposed,
 * which releases their share of the scope.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using Autofac;
using DynamicData;
using DynamicData.Kernel;
using MelraLin.MotionCatalyst.DomainModel.Protocol;
using MelraLin.ObvaNex.Dto;
using MelraLin.TimeLine;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Extensions.ObservableSelect;
using MelraLin.Utils.Extensions.ObservableSwitch;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Utils;
using TelnoRen.Common;
using TelnoRen.Model.Analysis.Entries;
using TelnoRen.Model.Collect;
using TelnoRen.Model.Databox;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Model.ProgramSettings.Program;
using TelnoRen.Model.Protocol;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Protocol;

// ReSharper disable AccessToDisposedClosure

namespace TelnoRen.Model.Analysis
{
  /// <summary>
  /// Exposes the filtered entries for one take analysis and owns the Autofac container they are
  /// resolved from.
  /// </summary>
  public class AnalysisEntriesPlaybackModel : IAnalysisEntriesModel
  {
    private readonly IObservable<TimeLineState> _playbackStateObs;
    private readonly IObservable<TimeSpan> _durationObs;
    private readonly ISchedulers _schedulers;
    private readonly ISettingsModel _settings;
    private readonly CompositeDisposable _cds = new CompositeDisposable();
    /// <summary>
    /// Shared by entry creation and entry disposal so the two never overlap.
    /// </summary>
    private readonly object _lockObject = new object();
    private bool _isDisposed;
    private readonly IDbRepository _dbRepository;
    private readonly IContainer _analysisEntriesContainer;

    public AnalysisEntriesPlaybackModel(
      IObservable<Optional<TakeAnalysis>> analysisObs,
      string name,
      IObservable<TimeLineState> playbackStateObs,
      IObservable<TimeSpan> durationObs,
      ISchedulers schedulers,
      ISettingsModel settings,
      IDbRepository dbRepository)
    {
      Name = name ?? throw new ArgumentNullException(nameof(name));
      _playbackStateObs = playbackStateObs ?? throw new ArgumentNullException(nameof(playbackStateObs));
      _durationObs = durationObs ?? throw new ArgumentNullException(nameof(durationObs));
      _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));
      _settings = settings ?? throw new ArgumentNullException(nameof(settings));
      _dbRepository = dbRepository ?? throw new ArgumentNullException(nameof(dbRepository));

      // Registers every type in this assembly assignable to IAnalysisEntry, as itself and as its
      // interfaces, so CreateEntry can resolve an entry from a runtime Type.
      var containerBuilder = new ContainerBuilder();
      containerBuilder
        .RegisterAssemblyTypes(GetType().Assembly)
        .Where(t => t.IsAssignableTo<IAnalysisEntry>())
        .AsImplementedInterfaces()
        .AsSelf();

      containerBuilder.RegisterInstance(schedulers);

      // Emits the current units on subscription and again after each save of the general settings.
      // The cast requires _settings.General to be a SettingsFile<GeneralSettings> and fails when
      // the stream is subscribed if it is not.
      var currentUnits = Observable
        .FromEvent<GeneralSettings>(
          h => ((SettingsFile<GeneralSettings>) _settings.General).Saved += h,
          h => ((SettingsFile<GeneralSettings>) _settings.General).Saved -= h)
        .StartWith(_settings.General)
        .Select(v => v.Units);

      containerBuilder.RegisterInstance(currentUnits);

      _analysisEntriesContainer = containerBuilder.Build(ContainerBuildOptions.None);

      // Emits only when analysisObs emits and a sport value has already arrived. The result is
      // None unless both the analysis and its sport are present; otherwise it is a tuple of
      // analysis, sport and the protocol built from that sport with right handedness.
      var protocolObs = analysisObs
        .WithLatestFrom(
          analysisObs
            .SelectOpt(v => v.DataView.Sport)
            .SwitchOpt(),
          (analysis, sport) =>
            analysis.Combine(
              sport,
              (a, b) =>
                (a, b, ProtocolFactory.Create(b.ToProtocols(), new AnalysisEntryMetaInfo(a), Handedness.Right))));

      var transformsObs = ObservableChangeSet
        .Create<TakeAnalysisWithAnalysisEntries>(s =>
          protocolObs.SubCatchLog(x =>
          {
            Log.Model.Debug("AnalysisEntriesModel[" + Name + "]: Analysis changed: " + x.ValueOrDefault().ToString());

            // A missing or already disposed analysis empties the list, and its removed items are
            // disposed downstream.
            if (!x.HasValue || x.Value.Item1.IsDisposed)
            {
              s.Clear();
              return;
            }

            var (analysis, _, protocol) = x.Value;

            // The child scope is tagged with the analysis and receives that analysis's parts
            // through RegisterAnalysis, so entry constructors can take them as dependencies.
            var analysisScope = _analysisEntriesContainer
              .BeginLifetimeScope(
                analysis,
                v => RegisterAnalysis(v, analysis))
              .Own();

            // Replaces all items in one edit, giving one item per playback entry type, each
            // holding a share of the same scope. For three playback types the list goes to three
            // items, and the previous items are removed and disposed.
            s.Edit(l =>
            {
              l.Clear();
              l.Add(protocol.AnalysisEntryTypes.Playback
                .Select(v => new TakeAnalysisWithAnalysisEntries(analysis, v, analysisScope.Share())));
            });
          }))
        .DisposeMany();

      // Each item gets an entry and its own cancellation token source. Items whose CreateEntry
      // returned null are dropped before disposal handling and the final conversion.
      var transforms = transformsObs
        .TransformWithLock(v => new AnalysisEntryWithTokenSource(CreateEntry(v), new CancellationTokenSource()))
        .Filter(v => v.AnalysisEntry != null)
        .DisposeManyWithLockAndToken(t => _lockObject)
        .Transform(v => v.CreateAnalysisEntryWithToken());

      // An entry stays in the list only while its HasData observable last emitted true.
      Entries = transforms
        .FilterOnObservable(v => v.AnalysisEntry.HasData)
        .Catch<IChangeSet<AnalysisEntryWithToken>, Exception>(e =>
        {
          Log.Model.Error(e, "Exception creating entries");
          return Observable.Empty<IChangeSet<AnalysisEntryWithToken>>();
        })
        .AsObservableList();
    }

    public IObservableList<AnalysisEntryWithToken> Entries { get; }
    private string Name { get; }

    public void Dispose()
    {
      if (_isDisposed)
      {
        return;
      }

      // Disposes the container first, which also ends child scopes still open, then the list.
      try
      {
        _analysisEntriesContainer.Dispose();

        _cds.Dispose();

        Entries.Dispose();

      }
      finally
      {
        // Set in finally so that a throwing disposal still makes later calls return early.
        _isDisposed = true;
      }
    }

    /// <summary>
    /// Resolves the entry for one item, or returns null when it should not be shown. The vertical
    /// force by pressure graph is created only for a BP3, BP3s or BP3XL plate whose file has no
    /// force data. For example, a BP3s recording with force data, or one with no pressure pad, gets
    /// null. Every other entry type is resolved unconditionally.
    /// </summary>
    private IAnalysisEntry CreateEntry(TakeAnalysisWithAnalysisEntries v)
    {
      if (v.AnalysisEntryType == typeof(AnalysisEntryGraphVerticalForceByPressure))
      {
        var hasForceData = v.TakeAnalysis.DataView.ForceWithLayout.Any();

        if (v.TakeAnalysis.DataView.PressurePad != null)
        {
          var bp = BalancePlateVersionDetector.DetectBalancePlateVersion(
              v.TakeAnalysis.DataView.PressurePad.DeviceIdentifier,
              v.TakeAnalysis.DataView.SensorPlateVersion.PressurePad);

          switch (bp)
          {
            case BalancePlateVersionEnum.BP3:
            case BalancePlateVersionEnum.BP3s:
            case BalancePlateVersionEnum.BP3XL:
              // For BP3s, create the entry only if there is no force data in the file
              if (!hasForceData)
              {
                return (IAnalysisEntry) v.LifeTimeScope.Value
                  .Resolve(v.AnalysisEntryType);
              }

              break;
          }
        }

        return null;
      }

      return (IAnalysisEntry) v.LifeTimeScope.Value
        .Resolve(v.AnalysisEntryType);
    }

    /// <summary>
    /// Carries one analysis, one entry type and a share of that analysis's scope. Disposing it
    /// disposes that share at most once.
    /// </summary>
    private class TakeAnalysisWithAnalysisEntries : IDisposable
    {
      private bool _isDisposed;

      public TakeAnalysis TakeAnalysis { get; }
      public Type AnalysisEntryType { get; }
      public Ref<ILifetimeScope> LifeTimeScope { get; }

      public TakeAnalysisWithAnalysisEntries(TakeAnalysis takeAnalysis,
        Type analysisEntryType,
        Ref<ILifetimeScope> lifeTimeScope)
      {
        TakeAnalysis = takeAnalysis;
        AnalysisEntryType = analysisEntryType;
        LifeTimeScope = lifeTimeScope;
      }

      public void Dispose()
      {
        if (_isDisposed)
        {
          return;
        }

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
    /// Places the analysis and its parts into the child scope, along with the model's own settings,
    /// schedulers, repository, playback state and duration. Sport is registered explicitly as
    /// IObservable&lt;SportEnum&gt; so entries can request it by that type.
    /// </summary>
    private void RegisterAnalysis(ContainerBuilder containerBuilder, TakeAnalysis analysis)
    {
      var bookmarks = analysis.Bookmarks;
      containerBuilder.RegisterInstance(analysis);
      containerBuilder.RegisterInstance(analysis.DataView);
      containerBuilder.RegisterInstance(analysis.Bookmarks);
      containerBuilder.RegisterInstance(analysis.GolfSwing);
      containerBuilder.RegisterInstance(analysis.TorbetroForceAnalysis);
      containerBuilder.RegisterInstance(analysis.TorquePersonZAnalysis);
      containerBuilder.RegisterInstance(analysis.PersonWeight);
      containerBuilder.RegisterInstance(analysis.AngularMomentum);
      containerBuilder.RegisterInstance(analysis.InitialCenterOfMass);
      containerBuilder.RegisterInstance(analysis.VerticalVelocity);
      containerBuilder.RegisterInstance(analysis.Stance);
      containerBuilder.RegisterInstance(analysis.CenterOfPressure);
      containerBuilder.RegisterInstance<IObservable<SportEnum>>(analysis.DataView.Sport);
      containerBuilder.RegisterInstance(bookmarks);
      containerBuilder.RegisterInstance(_settings);
      containerBuilder.RegisterInstance(_schedulers);
      containerBuilder.RegisterInstance(_dbRepository);
      containerBuilder.RegisterInstance(_playbackStateObs);
      containerBuilder.RegisterInstance(_durationObs);
    }
  }
}
