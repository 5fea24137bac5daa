/*
 * Supplies fixed option lists and current choices for the motion capture settings interface: batch
 * sizes, execution providers, preprocessing strategies and person-detect models. All busy and
 * download-progress flags start false, and the download progress is 0. Lists built with
 * Enum.GetValues contain every member of their enum in ascending value order, while the execution
 * provider list is limited to two entries. The three commands return null, the benchmark event is
 * never raised, and Dispose does nothing.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Interfaces.Settings;

namespace TelnoRen.ViewModel.Design.Settings;

public sealed class MotionCaptureSettingsViewDesignVM : IMotionCaptureSettingsViewVM
{
    /// <summary>
    /// Field initializers run before the constructor body, so these arrays already exist when the
    /// constructor starts.
    /// </summary>
    public PreprocessingStrategyEnum[] PreprocessingStrategies { get; } = Enum.GetValues<PreprocessingStrategyEnum>();
    public PersonDetectModelEnum PersonDetectModel { get; set; } = PersonDetectModelEnum.Medium;
    public PersonDetectModelEnum[] PersonDetectModels { get; } = Enum.GetValues<PersonDetectModelEnum>();

    public MotionCaptureSettingsViewDesignVM()
    {
        MotionCaptureBatchSize = 1;
        // A collection expression creates the int array; the current size of 1 is its first entry,
        // so the selected value is one of the offered sizes.
        MotionCaptureBatchSizes =
        [
            1, 4, 8, 12, 16, 20, 24, 32
        ];
        
        ExecutionProvider = ExecutionProviderEnum.DirectML;
        // DirectML is both the current provider and the first of the two offered.
        ExecutionProviders = new[] { ExecutionProviderEnum.DirectML, ExecutionProviderEnum.CPU };
        // Built with an empty message string and false.
        ExecutionProviderWarning = new ExecutionProviderWarning(string.Empty, false);
        IsMotionCaptureAvailable = true;
        
        TensorRTUseFP16 = false;
        
        IsLoading = false;
        IsLongLoading = false;
        IsCaptureInProgress = false;
        IsMocapProcessing = false;
        
        IsDownloading = false;
        DownloadProgress = 0;
        // With NeedsComponentDownload true but IsDownloading false, progress 0 and this text, the
        // state reads as a download being needed but not yet started.
        DownloadProgressText = "Not downloading";
    }

    public void Dispose()
    {
    }

    public int MotionCaptureBatchSize { get; set; }
    public int[] MotionCaptureBatchSizes { get; }
    public ExecutionProviderEnum ExecutionProvider { get; set; }
    public ExecutionProviderEnum[] ExecutionProviders { get; }
    public ExecutionProviderWarning ExecutionProviderWarning { get; }
    public bool TensorRTUseFP16 { get; set; }
    /// <summary>
    /// Never assigned, so it holds the enum's default, the member whose value is zero, or a bare
    /// zero if no member has that value.
    /// </summary>
    public PreprocessingStrategyEnum PreprocessingStrategy { get; set; }
    public bool IsMotionCaptureAvailable { get; }
    public bool IsLoading { get; }
    public bool IsLongLoading { get; }
    public bool IsCaptureInProgress { get; }
    public bool IsMocapProcessing { get; }
    
    public bool NeedsComponentDownload { get; } = true;
    public bool IsDownloading { get; }
    public int DownloadProgress { get; }
    public string DownloadProgressText { get; }
    public bool IsProviderSelectionEnabled { get; } = true;

    /// <summary>
    /// All three commands read as null.
    /// </summary>
    public ReactiveUI.IReactiveCommand DownloadComponentsCommand => null;
    public ReactiveUI.IReactiveCommand CancelDownloadCommand => null;
    public event EventHandler<TelnoRen.ViewModel.Interfaces.Dialogs.IMocapPerformanceBenchmarkDialogVM> OpenPerformanceBenchmarkDialog;
    public ReactiveUI.IReactiveCommand OpenPerformanceBenchmarkCommand => null;
}
