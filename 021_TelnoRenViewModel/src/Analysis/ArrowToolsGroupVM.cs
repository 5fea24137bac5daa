/*
 * Shows three arrow drawing tools as one selectable group with the first one selected, and raises
 * SelectedToolChanged with the chosen tool's DrawingTool value whenever a non-null tool is
 * assigned.
 */
using MelraLin.WpfFramework.Controls.Drawing;
using MelraLin.WpfFramework.VM;
using DrawingTool = MelraLin.MotionCatalyst.DomainModel.Analysis.Drawing.DrawingTool;
using System;
using System.Collections.ObjectModel;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Analysis
{
    public sealed class ArrowToolsGroupVM : ViewModelBase, IDrawingToolsGroupVM
    {
        private IDrawingToolVM? _selectedTool;

        /// <summary>
        /// Starts with an empty handler, so the setter can raise the event without a null check
        /// even when nothing has subscribed.
        /// </summary>
        public event Action<DrawingTool> SelectedToolChanged = (a) => { };

        public ArrowToolsGroupVM()
        {
            ToolGroup = new ObservableCollection<IDrawingToolVM>()
            {
                new DrawingToolVM(DrawingTool.Arrow, "Arrow", "Arrow"),
                new DrawingToolVM(DrawingTool.VerticalArrow, "Vertical Arrow", "Vertical Arrow"),
                new DrawingToolVM(DrawingTool.HorizontalArrow, "Horizontal Arrow", "Horizontal Arrow")
            };

            // The default is written to the field directly, so no change notification or
            // SelectedToolChanged is raised during construction.
            _selectedTool = ToolGroup[0];
        }

        public ObservableCollection<IDrawingToolVM> ToolGroup { get; }

        public IDrawingToolVM? SelectedTool
        {
            get => _selectedTool;
            set
            {
                // A null value (a combo box clears its selection) is ignored, so a tool stays
                // selected.
                if (value is null)
                    return;
                SetValue(ref _selectedTool, value);
                // Raised on every assignment, even when the value is unchanged.
                SelectedToolChanged(_selectedTool!.Tool);
            }
        }
    }
}
