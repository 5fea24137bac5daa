/*
 * Holds the tools panel state: drawing tools, the cursor, zoom commands for fit, fill and subject
 * focus, and flags for which controls are visible and which zoom mode is active.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IToolsVM
    {
        IDrawingToolsVM DrawingTools { get; }

        bool IsEnabled { get; set; }

        Cursor Cursor { get; set; }

        void AddViewPort(IVideoViewVM videoViewA, ViewPort viewPort);

        bool IsZoomingEnabled { get; set; }

        ICommand FitVideosCommand { get; }

        ICommand FillVideosCommand { get; }

        ICommand SubjectFocusVideosCommand { get; }

        bool IsColorVisible { get; }

        bool IsLineThicknessVisible { get; }

        bool IsZoomVisible { get; }

        bool IsZoomAllVisible { get; }

        /// <summary>
        /// Each zoom mode has its own read-only flag rather than sharing a single mode value.
        /// </summary>
        bool IsZoomModeFill { get; }

        bool IsZoomModeFit { get; }

        bool IsZoomModeSubjectFocus { get; }

        bool IsSubjectFocusUnavailable { get; }
    }
}
