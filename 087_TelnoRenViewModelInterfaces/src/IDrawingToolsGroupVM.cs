/*
 * Groups related drawing tools, tracks the chosen one, and raises SelectedToolChanged with the
 * DrawingTool value rather than the tool's view-model.
 */
using System.Collections.ObjectModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.Drawing;

namespace TelnoRen.ViewModel.Interfaces
{
	public interface IDrawingToolsGroupVM
	{
		ObservableCollection<IDrawingToolVM> ToolGroup { get; }
		IDrawingToolVM SelectedTool { get; set; }
		event System.Action<DrawingTool> SelectedToolChanged;
	}
}
