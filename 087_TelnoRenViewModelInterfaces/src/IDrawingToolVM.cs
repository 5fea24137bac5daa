/*
 * Describes one drawing tool as its DrawingTool value plus display Name and Tooltip.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.Drawing;

namespace TelnoRen.ViewModel.Interfaces
{
   
	public interface IDrawingToolVM
	{
		DrawingTool Tool { get; }
		string Name { get; }
		string Tooltip { get; }

	}
}
