/*
 * Publishes the analysis view mode through a non-blocking observable and lets callers set it.
 */
using System;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings.Gui;

namespace TelnoRen.Model.Interfaces.Analysis;

public interface IAnalysisViewModeModel : IDisposable
{
	INonBlockingObservable<ViewMode> AnalysisViewMode { get; }
	void SetAnalysisViewMode(ViewMode v);
}
