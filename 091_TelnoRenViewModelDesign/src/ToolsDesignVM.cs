using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
    /// <summary>
    /// Design-time video tool settings; the zoom flags are fixed with Fill as the only active mode.
    /// </summary>
    public class ToolsDesignVM : IToolsVM
    {
        /// <summary>
        /// Both child tool models are created here and never replaced, since their properties are
        /// get-only.
        /// </summary>
        public ToolsDesignVM()
        {
            DrawingTools = new DrawingToolsDesignVM();
            SyncTool = new SyncToolDesignVM();
        }

        #region IToolsVM

        /// <summary>
        /// Gets the drawing tools.
        /// </summary>
        public IDrawingToolsVM DrawingTools { get; }

        /// <summary>
        /// Gets the sync tool.
        /// </summary>
        public ISyncToolVM SyncTool { get; }

        /// <summary>
        /// Converts the left/right current A/B tuple into an enum.
        /// </summary>
        public MultiViewModeEnum CurrentMultiViewModeEnum { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is enabled.
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Gets or sets the cursor.
        /// </summary>
        /// <value>The cursor.</value>
        public Cursor Cursor { get; set; }

        /// <summary>
        /// Gets or sets the zooming enabled.
        /// </summary>
        /// <value>The zooming enabled.</value>
        public bool IsZoomingEnabled { get; set; }

        /// <summary>
        /// Gets the fit videos command.
        /// </summary>
        /// <value>The fit videos command.</value>
        public ICommand FitVideosCommand => ReactiveUI.ReactiveCommand.Create(() =>
        {});

        /// <summary>
        /// Gets the fill videos command.
        /// </summary>
        /// <value>The fill videos command.</value>
        public ICommand FillVideosCommand => ReactiveUI.ReactiveCommand.Create(() =>
        {});

        /// <summary>
        /// Gets the subject focus videos command.
        /// </summary>
        /// <value>The subject focus videos command.</value>
        public ICommand SubjectFocusVideosCommand => ReactiveUI.ReactiveCommand.Create(() =>
        {});

        /// <summary>
        /// Gets a value indicating whether this instance IsZoomModeFill.
        /// </summary>
        /// <value><c>true</c> if IsZoomModeFill; otherwise, <c>false</c>.</value>
        public bool IsZoomModeFill => true;

        /// <summary>
        /// Gets a value indicating whether this instance IsZoomModeFit.
        /// </summary>
        /// <value><c>true</c> if IsZoomModeFit; otherwise, <c>false</c>.</value>
        public bool IsZoomModeFit => false;

        /// <summary>
        /// Gets a value indicating whether this instance IsZoomModeSubjectFocus.
        /// </summary>
        /// <value><c>true</c> if IsZoomModeSubjectFocus; otherwise, <c>false</c>.</value>
        public bool IsZoomModeSubjectFocus => false;

        /// <summary>
        /// Gets a value indicating whether this instance IsSubjectFocusUnavailable.
        /// </summary>
        /// <value><c>true</c> if IsSubjectFocusUnavailable; otherwise, <c>false</c>.</value>
        public bool IsSubjectFocusUnavailable => false;

        /// <summary>
        /// Gets a value indicating whether this instance IsColorVisible.
        /// </summary>
        /// <value><c>true</c> if IsColorVisible; otherwise, <c>false</c>.</value>
        public bool IsColorVisible => true;

        /// <summary>
        /// Gets a value indicating whether this instance IsLineThicknessVisible.
        /// </summary>
        /// <value>
        /// <c>true</c> if IsLineThicknessVisible; otherwise, <c>false</c>.
        /// </value>
        public bool IsLineThicknessVisible => true;

        /// <summary>
        /// Gets a value indicating whether this instance IsZoomVisible.
        /// </summary>
        /// <value>
        /// <c>true</c> if IsZoomVisible; otherwise, <c>false</c>.
        /// </value>
        public bool IsZoomVisible => true;

        /// <summary>
        /// Gets a value indicating whether this instance IsZoomAllVisible.
        /// </summary>
        /// <value>
        /// <c>true</c> if IsZoomAllVisible; otherwise, <c>false</c>.
        /// </value>
        public bool IsZoomAllVisible => true;

        /// <summary>
        /// Ignores the viewport; the design model keeps no viewport list.
        /// </summary>
        public void AddViewPort(IVideoViewVM videoViewA, ViewPort viewPort)
        {
        }
        #endregion IToolsVM
    }
}
