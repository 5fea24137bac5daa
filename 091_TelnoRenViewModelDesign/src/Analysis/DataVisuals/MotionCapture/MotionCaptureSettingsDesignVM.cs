/*
 * Implements IMotionCaptureSettingsVM on a ReactiveObject base with fixed motion-capture state.
 * The constructor builds a read-only list of two video sources, one calibrated and one not, and
 * every other member is a constant or a plain auto-property. The command properties are never
 * assigned and stay null, and Dispose does nothing. The status text, the progress value and the
 * loading flags are constant.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;

namespace TelnoRen.ViewModel.Design.Analysis.DataVisuals.MotionCapture;

public sealed class MotionCaptureSettingsDesignVM : ReactiveObject, IMotionCaptureSettingsVM
{
    #region Construction

    /// <summary>
    /// The inner ObservableCollection is not stored anywhere, so the wrapped list stays fixed at
    /// these two entries. Their differing IsCalibrated values give one calibrated source and one
    /// uncalibrated source.
    /// </summary>
    public MotionCaptureSettingsDesignVM()=>
        VideoSources = new ReadOnlyObservableCollection<IMotionCaptureVideoSourceVM>( new ObservableCollection<IMotionCaptureVideoSourceVM>
                                                                                       {
                                                                                           new MotionCaptureVideoSourceDesignVM{ IsCalibrated = true},
                                                                                           new MotionCaptureVideoSourceDesignVM{ IsCalibrated = false}
                                                                                       });

    #endregion Construction

    #region Motion Capture

    public bool IsMocapButtonEnabled    => true;
    public bool IsMocapButtonVisible    => true;
    /// <summary>
    /// The private setters are never called in this class, so both mocap commands and the two error
    /// commands below always read null.
    /// </summary>
    public ICommand? ProcessMocapCommand { get; private set; }
    public ICommand? CancelMocapProcessingCommand { get; private set; }
    public bool IsProcessing { get; set; }
    public bool IsMotionCaptureToggleEnabled { get; set; }

    public bool IsMotionCaptureToggleChecked { get; set; } = true;
    public bool IsInPlayback { get; set; } = true;

    public double      Progress { get; } = 0.5;

    public bool  IsMissingCameraCalibration  { get; set; } = true;
    public string MocapStatusText { get; }            = "Process Mocap";

    #region Error-related work

    public ICommand? OpenErrorDialogCommand { get; private set; }
    public ICommand? ClosePopupCommand { get; private set; }

    #endregion Error-related work

    #endregion Motion Capture

    public bool HasTakeOpenInViewPortB { get; }              = true;
    public bool IsLoading { get; }                           = true;
    public bool IsLongLoading { get; set; }                  = true;
    public bool IsTakeModelLoading { get; }                  = true;

    public ReadOnlyObservableCollection<IMotionCaptureVideoSourceVM> VideoSources { get; }

    /// <summary>
    /// Starts as an empty list, and HasInitializationError starts false, so the default state
    /// reports no initialization errors.
    /// </summary>
    public IList<string?> InitializationErrors { get; } = new List<string?>();
    public ViewPort ViewPortToProcess { get; set; }
    public bool HasInitializationError { get; set; }
    public bool IsErrorPopupToggleChecked { get; set; } = false;

    public void Dispose()
    { }

    public bool IsCameraListVisiblePlayback { get; set; } = true;
}
