using System.Windows;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
    public class ToolsDesignVM : IToolsVM
    {
        #region Constructor
        public ToolsDesignVM()
        {
            DrawingTools = new DrawingToolsDesignVM();
            SyncTool = new SyncToolDesignVM();
        }
        #endregion

        #region IToolsVM Members

        public IDrawingToolsVM DrawingTools { get; private set; }

        public ISyncToolVM SyncTool { get; private set; }

        public MultiViewModeEnum CurrentMultiViewModeEnum { get; set; }

        public bool IsEnabled { get; set; }

        public Cursor Cursor { get; set; }

        public bool IsPanningEnabled { get; set; }

        /// <summary>
        /// Viewports are not tracked, so nothing changes after this call.
        /// </summary>
        public void AddViewPort(IVideoViewVM videoViewA, ViewPort viewPort)
        {
        }

        #endregion
    }

    internal class ScreenLayoutItemDesignVM : IScreenLayoutItemVM
    {
        #region Constructor
        public ScreenLayoutItemDesignVM(ViewAnglesEnum viewMode, string title)
        {
            ViewMode = viewMode;
            Title = title;
        }
        #endregion

        public bool IsEnabled { get; set; }
        public string Title { get; private set; }
        public ViewAnglesEnum ViewMode { get; private set; }
    }
}
