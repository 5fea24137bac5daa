/*
 * Design-time drawing tool group that holds the three line tools (free line, horizontal and
 * vertical) in an observable collection. The first tool is preselected, so a view bound to
 * SelectedTool starts with a selection.
 */
using System;
using System.Collections.ObjectModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.Drawing;
using JetBrains.Annotations;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
    [UsedImplicitly]
    public sealed class LineToolsGroupDesignVM : IDrawingToolsGroupVM
    {
        #region Constructors
        public LineToolsGroupDesignVM()
        {
            ToolGroup = new ObservableCollection<IDrawingToolVM>
            {
                new DrawingToolDesignVM(DrawingTool.Line, "Line (L)"),
                new DrawingToolDesignVM(DrawingTool.HorizontalLine, "Horizontal Line"),
                new DrawingToolDesignVM(DrawingTool.VerticalLine, "Vertical Line")
            };

            // Index 0 is the first tool in the initializer above, so reordering that list changes
            // which tool starts selected.
            SelectedTool = ToolGroup[0];
        }
        #endregion
        #region Properties
        public ObservableCollection<IDrawingToolVM> ToolGroup { get; }

        public IDrawingToolVM SelectedTool { get; set; }
        #endregion

        #region Events
        public event Action<DrawingTool>? SelectedToolChanged;
        #endregion
    }
}
