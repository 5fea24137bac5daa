/*
 * Design-time feedback screen that can always be shown. It starts in the Logo state and owns its
 * own analysis-capture view model. That capture view model is the one thing Dispose releases.
 */
using System;
using System.Windows;
using MelraLin.Win32.Windowing;
using TelnoRen.Model.Interfaces.Interaction.Enums;
using TelnoRen.ViewModel.Interfaces;
using Monitor = MelraLin.Win32.InteropHelpers.Monitor;

namespace TelnoRen.ViewModel.Design;

public sealed class FeedbackScreenDesignVM : IFeedbackScreenVM
{
    public FeedbackScreenDesignVM ()
    {
        CanShow             = true;
        // Created here and owned by this object, which is why Dispose disposes it.
        AnalysisCaptureVM   = new AnalysisCaptureDesignVM ();
        // State is the enum member's name as a string, here Logo.
        State               = StudentScreenStateEnum.Logo.ToString ();
    }

    public string               State { get; }
    public FrameworkElement? VideoImageControl { get; set; }
    public IAnalysisCaptureVM   AnalysisCaptureVM { get; }
    public bool                 Visible { get; set; }
    public bool                 CanShow { get; }
    public event Action<Monitor>? RequestMoveToMonitor;

    /// <summary>
    /// Does nothing, so the window stays where it is at design time.
    /// </summary>
    public void MoveToMonitor (Monitor monitor)
    {

    }

    public void Dispose ()
    {
        // Releases the capture view model made in the constructor.
        this.AnalysisCaptureVM.Dispose ();
    }
}
