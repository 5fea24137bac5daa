using MelraLin.MotionCatalyst.DomainModel.Analysis;
using System.Windows;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Zoom state for one view port.
    /// </summary>
    public interface IZoomVM
    {
        double Zoom { get; set; }
        VideoZoomModeEnum ViewPortZoomMode { get; set; }
        ICommand ZoomInCommand { get; }
        ICommand ZoomOutCommand { get; }
        ICommand ZoomFitCommand { get; }
        ICommand ZoomFillCommand { get; }
        /// <summary>
        /// When this is false, subject focus is also unavailable, as the IsSubjectFocusUnavailable
        /// summary states.
        /// </summary>
        bool ZoomingEnabled { get; set; }

        /// <summary>
        /// The subject-focus crop bounds in video source pixel coordinates.
        /// Null when no motion capture data is available or subject focus is unavailable.
        /// </summary>
        Rect? SubjectFocusRect { get; set; }

        /// <summary>
        /// Whether motion capture data is loaded for the current video source.
        /// </summary>
        bool HasMocapData { get; set; }

        /// <summary>
        /// Whether the Subject Focus zoom mode is unavailable (zoom disabled or no mocap data).
        /// </summary>
        bool IsSubjectFocusUnavailable { get; }

        /// <summary>
        /// Activates subject-focus zoom mode on this view port.
        /// </summary>
        ICommand ZoomSubjectFocusCommand { get; }
    }
}
