using System.Windows;
using MelraLin.Win32.Windowing;

namespace TelnoRen.ViewModel.Interfaces;

/// <summary>
/// State for the feedback window, which can be moved to and fullscreened on another monitor.
/// </summary>
public interface IFeedbackScreenVM : IDisposable
{
    string State { get; }
    /// <summary>
    /// Set by the view so the VM can reach the element that shows video.
    /// </summary>
    FrameworkElement? VideoImageControl { get; set; }
    IAnalysisCaptureVM AnalysisCaptureVM { get; }
    bool Visible { get; set; }
    
    /// <summary>
    /// Guards Visible; showing the screen when this is false is outside the contract.
    /// </summary>
    bool CanShow { get; }
    
    /// <summary>
    /// Fullscreen/squarescreen, settings dialog will place this window on another monitor than the main telnoren app
    /// </summary>
    event Action<Monitor> RequestMoveToMonitor;

    /// <summary>
    /// Fullscreen this VM on the provided monitor
    /// </summary>
    /// <param name="monitor"></param>
    void MoveToMonitor(Monitor monitor);
}
