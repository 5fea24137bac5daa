/*
 * Drives the shaft-fitting analysis panel for one take. It decides up front whether the take can
 * be analysed and keeps the manually pushed stage in a subject. For valid takes, it merges that
 * stage with bookmark state, the fitted shaft and the busy flag into the published CurrentStage.
 * RunAnalysis moves the subject through loading, the connectivity check and calculation, and
 * reports failure through the same subject instead of throwing. Titles are constants, HasData
 * follows a feature flag and the take's activity, and key metrics come from the shaft-fitting
 * metric category.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;

using DynamicData;
using DynamicData.Kernel;

using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;
using MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa;
using MelraLin.MotionCatalyst.DomainModel.Text;
using MelraLin.Utils.Rx;

using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Gui;

using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Analysis.KeyMetrics;
using TelnoRen.Model.Interfaces.Analysis.ShaftFitting;
using TelnoRen.Model.Interfaces.FeatureFlags;
using TelnoRen.Utilities.Network;

namespace TelnoRen.Model.Analysis.Entries;

public class AnalysisEntryPelviRa : AnalysisEntryBase, IAnalysisEntryPelviRa
{
    public new const DataBoxType TypeStatic = DataBoxType.PelviRa;
    private const string TitleStatic = "Shaft Fitting";
    private const string ShortTitleStatic = "Shaft Fitting";
    private const DataBoxGroup GroupStatic = DataBoxGroup.Stance;
    private const string OrientationTitleStatic = "";

    private bool _isDisposed;

    private readonly IPelviRaAnalysis _pelviRaAnalysis;
    /// <summary>
    /// Holds the stage set by CanRunAnalysis and RunAnalysis; as a BehaviorSubject it hands each
    /// new subscriber the latest stage at once.
    /// </summary>
    private readonly BehaviorSubject<ShaftFittingStageEnum> _currentStageSubject;

    public AnalysisEntryPelviRa(
        ITakeAnalysis takeAnalysis,
        IBookmarksModel bookmarks,
        IFeatureFlagsModel featureFlagsModel,
        IPelviRaAnalysis pelviRaAnalysis,
        ViewPort viewPort,
        IMetricsModel metricsModel)
    {
        if (bookmarks == null) throw new ArgumentNullException(nameof(bookmarks));
        if (pelviRaAnalysis == null) throw new ArgumentNullException(nameof(pelviRaAnalysis));
        if (featureFlagsModel == null) throw new ArgumentNullException(nameof(featureFlagsModel));

        _pelviRaAnalysis = pelviRaAnalysis;

        // CanRunAnalysis has to run before the subject is built, because it supplies the subject's
        // starting stage.
        var isValidTake = CanRunAnalysis(takeAnalysis, out var initialState);
        _currentStageSubject = new BehaviorSubject<ShaftFittingStageEnum>(initialState);

        // For a valid take, every change of the subject, the bookmarks, the shaft or the busy flag
        // re-evaluates the stage, once all four have emitted. Replay(1).RefCount() shares one
        // subscription and gives late subscribers the last result. Derived or empty takes skip the
        // combination, so only values pushed into the subject ever appear.
        CurrentStage = isValidTake
            ? _currentStageSubject
                .CombineLatest(
                    bookmarks.AreSet,
                    pelviRaAnalysis.Shaft,
                    pelviRaAnalysis.IsBusy,
                    ShaftFittingStageEvaluator.Evaluate)
                .Replay(1).RefCount()
            : _currentStageSubject;

        ViewPort = viewPort;
        Shaft = pelviRaAnalysis.Shaft;

        BrandingTitle = Observable.Return(BrandingEnum.PelviRa);

        Activity = takeAnalysis.DataView.Activity;

        // True only when the shaft-fitting feature flag is on and the activity is Swing; nothing
        // is emitted until both sources have produced a value.
        HasData = featureFlagsModel.Analysis.IsShaftFittingPelviRaEnabled
            .CombineLatest(takeAnalysis.DataView.Activity, (isFeatureFlagEnabled, activity) => (isFeatureFlagEnabled, activity))
            .Select(res => res.isFeatureFlagEnabled && res.activity == ActivityEnum.Swing);

        KeyMetrics = metricsModel.GetMetricsForCategory(MetricCategoryEnum.ShaftFitting).Connect();
    }

    /// <summary>
    /// Example: a derived take yields IsDerivedCalculatedTake and false even when it has samples. A
    /// recorded take with zero force samples yields RecordingResultTooShort and false. Any other
    /// take yields Initial and true.
    /// </summary>
    private static bool CanRunAnalysis(ITakeAnalysis takeAnalysis, out ShaftFittingStageEnum initialState)
    {
        var isDerivedTake = takeAnalysis.TakeType == TakeTypeEnum.Derived;
        var hasSamples = takeAnalysis.DataView.ForceWithLayout.Count > 0;
        
        if (isDerivedTake)
        {
            initialState = ShaftFittingStageEnum.IsDerivedCalculatedTake;
        }
        else
        {
            initialState = !hasSamples ? ShaftFittingStageEnum.RecordingResultTooShort : ShaftFittingStageEnum.Initial;
        }
        
        return !isDerivedTake && hasSamples;
    }

    public INonBlockingObservable<ActivityEnum> Activity { get; }

    public override IObservable<string> Title => Observable.Return(TitleStatic);
    public override IObservable<string> ShortTitle => Observable.Return(ShortTitleStatic);
    public override IObservable<string> OrientationTitle => Observable.Return(OrientationTitleStatic);
    public override IObservable<string> Group => Observable.Return(GroupStatic.GetStringValue());
    public override DataBoxType Type => TypeStatic;
    public override IObservable<bool> HasData { get; }

    public IObservable<ShaftFittingStageEnum> CurrentStage { get; }
    public ViewPort ViewPort { get; }
    public IObservable<Optional<PelviRaShaftDescription>> Shaft { get; }
    public IObservable<IChangeSet<IBaseStatistic, string>> KeyMetrics { get; }

    public override bool IsDisposed => _isDisposed;

    /// <summary>
    /// Exceptions from the connectivity check or the remote call are caught, turned into
    /// CalculateAndStorageFailed and logged at debug level, so awaiting callers never see them.
    /// After a successful save, no stage is pushed here.
    /// </summary>
    public async Task RunAnalysis()
    {
        try
        {
            _currentStageSubject.OnNext(ShaftFittingStageEnum.LoadingPelviRaResults);

            // Without a connection the method stops after NoConnection and never calls
            // GetAndSaveShaftFitting.
            if (!NetworkConnectivity.IsConnectedToInternet())
            {
                _currentStageSubject.OnNext(ShaftFittingStageEnum.NoConnection);
                return;
            }

            _currentStageSubject.OnNext(ShaftFittingStageEnum.CalculatingAndStoringPelviRaResults);
            await _pelviRaAnalysis.GetAndSaveShaftFitting().ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            _currentStageSubject.OnNext(ShaftFittingStageEnum.CalculateAndStorageFailed);

            Log.Model.Debug(exception, "Failed to retrieve data from PelviRa API.");
        }
    }

    /// <summary>
    /// Repeated calls return at once. The flag is set in the finally block, so a throw from either
    /// dispose still marks the entry disposed and later calls do nothing.
    /// </summary>
    public new void Dispose()
    {
        if (_isDisposed) return;

        try
        {
            _currentStageSubject.Dispose();
            base.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
