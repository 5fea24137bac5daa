using System;
using System.Windows;
using Monitor = MelraLin.Win32.InteropHelpers.Monitor;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Video shown on another monitor; disposing releases it.
    /// </summary>
    public interface IFeedbackScreenVM : IDisposable
    {
        string State { get; }

        FrameworkElement VideoImageControl { get; set; }

        /// <summary>
        ///     The parent VM
        /// </summary>
        IAnalysisCaptureVM AnalysisCaptureVM { get; }

        /// <summary>
        ///     If visible show it, if hidden hide it
        /// </summary>
        bool Visible { get; set; }


        /// <summary>
        ///     Validate if the feedbackscreen can show. Validation to consider:
        ///     * Current Screen
        ///     * Secondary Screen
        ///     * Secondary Moniter
        ///     * Currently is in Play, Stop, Playback, Buffer, or Capture
        /// </summary>
        bool CanShow { get; }

        /// <summary>
        /// Raised so the view moves the window; MoveToMonitor is the request entry point.
        /// </summary>
        event Action<Monitor> RequestMoveToMonitor;

        void MoveToMonitor(Monitor monitor);
    }
}
