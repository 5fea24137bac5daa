using MelraLin.Utils.Rx;

namespace TelnoRen.Model.Interfaces.FeatureFlags.Categories;

/// <summary>
/// Feature flags for KeyMetrics-related features and capabilities.
/// Controls availability of key performance analytics and metrics display functionality in data boxes.
/// </summary>
public interface IKeyMetricsFlagsModel : IFlagsModel, IDisposable
{
    /// <summary>
    /// Enables KeyMetrics functionality for data box analysis.
    /// Controls visibility of: SwingTransitionScoreViewModel, GolfSwingEvent
    /// </summary>
    IObservableProperty<bool> DataBoxInternalKeyMetrics { get; }

    /// <summary>
    /// Enables KeyMetrics functionality for data box analysis.
    /// Controls visibility of: DataBoxViewModel, AnalysisEvaluation, DataBoxEval
    /// </summary>
    IObservableProperty<bool> DataBoxKeyMetrics { get; }

    /// <summary>
    /// Enables KeyMetrics functionality for data export.
    /// Controls visibility of: MetricsPlaneRelativeToHorizonViewModel, MetricsWeightBias
    /// </summary>
    IObservableProperty<bool> ExportKeyMetrics { get; }

    /// <summary>
    /// Enables KeyMetrics functionality for golf analysis.
    /// Controls visibility of: GolfViewModel task
    /// </summary>
    IObservableProperty<bool> KeyMetricsGolf { get; }

    /// <summary>
    /// Enables KeyMetrics functionality for baseball analysis.
    /// Controls visibility of: BaseballBattingViewModel, BaseballPitchingViewModel tasks
    /// </summary>
    IObservableProperty<bool> KeyMetricsBaseball { get; }

    /// <summary>
    /// Enables KeyMetrics functionality for softball analysis.
    /// Controls visibility of: SoftballBattingViewModel, SoftballPitchingViewModel tasks
    /// </summary>
    IObservableProperty<bool> KeyMetricsSoftball { get; }
}
