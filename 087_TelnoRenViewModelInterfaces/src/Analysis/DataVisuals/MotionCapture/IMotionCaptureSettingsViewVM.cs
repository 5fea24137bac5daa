/*
 * Settings page for motion capture. For batch size, execution provider, preprocessing strategy and
 * person detection model it pairs the current value with an array of the allowed values. It also
 * reports loading, capture, processing and download state. DownloadComponentsCommand and
 * CancelDownloadCommand work on missing components, and DownloadProgress and DownloadProgressText
 * report the download. OpenPerformanceBenchmarkCommand sits beside the
 * OpenPerformanceBenchmarkDialog event, which passes an IMocapPerformanceBenchmarkDialogVM to its
 * listeners.
 */
using System;

using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;

using ReactiveUI;

using TelnoRen.ViewModel.Interfaces.Dialogs;
using TelnoRen.ViewModel.Interfaces.Settings;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;

public interface IMotionCaptureSettingsViewVM : IDisposable
{
    /// <summary>
    /// Get-only, like ExecutionProvider, whereas PreprocessingStrategy and PersonDetectModel can be
    /// set through this interface.
    /// </summary>
    int MotionCaptureBatchSize { get; }
    int[] MotionCaptureBatchSizes { get; }

    ExecutionProviderEnum ExecutionProvider { get; }
    ExecutionProviderEnum[] ExecutionProviders { get; }

    ExecutionProviderWarning ExecutionProviderWarning { get; }

    bool TensorRTUseFP16 { get; set; }

    PreprocessingStrategyEnum PreprocessingStrategy { get; set; }
    PreprocessingStrategyEnum[] PreprocessingStrategies { get; }

    bool IsMotionCaptureAvailable { get; }

    PersonDetectModelEnum PersonDetectModel { get; set; }
    PersonDetectModelEnum[] PersonDetectModels { get; }

    bool IsLoading { get; }
    bool IsLongLoading { get; }
    bool IsCaptureInProgress { get; }
    bool IsMocapProcessing { get; }

    bool NeedsComponentDownload { get; }

    bool IsDownloading { get; }
    int DownloadProgress { get; }
    string DownloadProgressText { get; }

    IReactiveCommand DownloadComponentsCommand { get; }
    IReactiveCommand CancelDownloadCommand { get; }

    IReactiveCommand OpenPerformanceBenchmarkCommand { get; }

    event EventHandler<IMocapPerformanceBenchmarkDialogVM> OpenPerformanceBenchmarkDialog;
}
