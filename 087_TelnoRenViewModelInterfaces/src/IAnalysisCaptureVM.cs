using System.Collections.ObjectModel;
using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel.Protocol;
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Interfaces.Capture;

namespace TelnoRen.ViewModel.Interfaces;

/// <summary>
/// Capture panel of the analysis screen: arming and triggering, buffer fill and gather progress,
/// the traffic light that sums up whether a take can be captured, and the take being captured.
/// </summary>
public interface IAnalysisCaptureVM : IDisposable
{
    bool CanEnable { get; set; }
    bool CanManualTrigger { get; }
    bool IsArmButtonChecked { get; set; }
    bool IsReadyToCapture { get; }
    string State { get; }

    ICommand ManualTriggerCommand { get; }
    ICommand ToggleArmCommand { get; }

    /// <summary>
    /// Buffer fill and gather progress, from 0.0 to 1.0.
    /// </summary>
    double FillBufferProgress { get; }
    double FillBufferDurationRemainingSeconds { get; }
    double GatherProgress { get; }
    double ArcProgress { get; }
    bool ShowArc { get; }
    bool ShowCaptureProgress { get; set; }
    int BufferingSecondsRemaining { get; }

    string CaptureInfoText { get; }
    bool ShowCaptureInfoText { get; }
    bool ShowSelectSportButton { get; }
    bool ShowManualTriggerButton { get; }

    ITakeCaptureVM ActiveCaptureVM { get; }
    ReadOnlyObservableCollection<ICaptureModelSource> CaptureModelSources { get; }
    ICaptureOptionsVM CaptureOptions { get; }
    ICaptureCountdownTriggerVM CountdownTriggerVM { get; }

    TrafficLightStateEnum TrafficLightState { get; }
    bool IsTrafficLightExpanded { get; set; }
    ICommand ToggleTrafficLightExpandedCommand { get; }
    bool HasBlockingError { get; }
    bool HasAnyProblem { get; }
    bool ShowTechnicalDetails { get; set; }
    ICommand ToggleShowTechnicalDetailsCommand { get; }

    /// <summary>
    /// Handedness used for the next take instead of the student's own; null keeps the student's.
    /// </summary>
    Handedness? HandednessOverride { get; set; }

    event Action ShowSwitchStudentOrGroupDropdownEvent;
}
