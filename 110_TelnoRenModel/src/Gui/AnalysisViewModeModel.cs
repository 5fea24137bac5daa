/*
 * Keeps the current analysis view mode, starting from the playback view mode stored in settings;
 * SetAnalysisViewMode pushes a new mode, and each subscriber to AnalysisViewMode first gets the
 * latest mode, then every later one.
 */
using System;
using System.Reactive.Subjects;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Gui;
using TelnoRen.Model.Interfaces.Analysis;
namespace TelnoRen.Model.Gui;


public sealed class AnalysisViewModeModel : IAnalysisViewModeModel, IDisposable
{
    private readonly BehaviorSubject<ViewMode> _analysisViewMode;
    private bool _isDisposed;

    public AnalysisViewModeModel(ISettingsModel settingsModel)
    {
        ArgumentNullException.ThrowIfNull(settingsModel);
        _analysisViewMode = new BehaviorSubject<ViewMode>(settingsModel.Gui.ViewModePlayback);
        AnalysisViewMode = _analysisViewMode.CastToNonBlocking();
    }

        

    public INonBlockingObservable<ViewMode> AnalysisViewMode { get; }

    public void Dispose()
    {
        if (_isDisposed) { return; }

        try
        {

            _analysisViewMode.Dispose();
        }
        finally
        {
            // Set in finally so that a Dispose that throws is still not retried on a second call.
            _isDisposed = true;
        }
    }

    public void SetAnalysisViewMode(ViewMode v)
    {
        _analysisViewMode.OnNext(v);
    }
}
