using System;
using ReactiveUI;
using TelnoRen.Model.ProgramSettings.Gui;

namespace TelnoRen.ViewModel.Interfaces
{
	/// <summary>
	/// View model for switching the analysis view between single and double modes; it must be
	/// disposed.
	/// </summary>
	public interface IAnalysisViewModeVM : IReactiveObject, IDisposable
	{
		/// <summary>
		/// Current analysis view mode: single or double
		/// </summary>
		ViewMode AnalysisViewMode { get; set; }
	}
}
