/*
 * Offers three measuring tools (setting a reference, measuring a length, measuring a diameter) as
 * one selectable group with the reference tool selected at start. Each accepted selection is
 * reported through SelectedToolChanged with the chosen tool's DrawingTool value.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.Drawing;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace TelnoRen.ViewModel.Analysis
{
    public sealed class MeasureToolsGroupVM : ReactiveUI.ReactiveObject, IDrawingToolsGroupVM
    {
        public MeasureToolsGroupVM()
        {
            ToolGroup = new ObservableCollection<IDrawingToolVM>{
                    new DrawingToolVM(DrawingTool.ReferenceMeasure, "Set reference", "Set reference"),
                    new DrawingToolVM(DrawingTool.LineMeasure, "Measure length", "Measure length"),
                    new DrawingToolVM(DrawingTool.DiameterMeasure, "Measure diameter", "Measure diameter"),
                };
            // Set through the field, so construction raises neither PropertyChanged nor
            // SelectedToolChanged; listeners learn the starting tool only by reading SelectedTool.
            _selectedTool = ToolGroup[0];
        }

        public ObservableCollection<IDrawingToolVM> ToolGroup { get; }

        /// <summary>
        /// Starts with an empty delegate so the setter can invoke the event without a null check
        /// when nobody has subscribed.
        /// </summary>
        public event Action<DrawingTool> SelectedToolChanged = delegate { };

        private IDrawingToolVM _selectedTool;

        public IDrawingToolVM SelectedTool
        {
            get => _selectedTool;
            set
            {
                // A null value (a combo box clears its selection) is ignored, so a tool stays
                // selected.
                if (value is null)
                    return;
                this.RaiseAndSetIfChanged(ref _selectedTool, value);
                // Raised on every set, even when the value is unchanged.
                SelectedToolChanged(_selectedTool.Tool);
            }
        }
    }
}
