/*
 * Wraps one capture model source for the debug view. It exposes the source through each optional
 * capability interface the source implements. For interval sources it also creates a nested
 * interval view model, which this object owns and disposes.
 */
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using System;
using ReactiveUI;

namespace TelnoRen.ViewModel.Windows.DebugViewer;

public sealed class CaptureSourceDebugViewVM : ReactiveObject, ICaptureSourceDebugViewVM, IDisposable
{
    #region Private Instance Variables

    private readonly DisposableGroup _sub = new();
    private bool _isDisposed;

    #endregion Private Instance Variables

    #region Constructors

    public CaptureSourceDebugViewVM(CaptureDebugViewVM modelSource, ICaptureModelSource captureModelSource)
    {
        ModelSource = captureModelSource ?? throw new ArgumentNullException(nameof(captureModelSource));

        // Each cast yields null when the source lacks that capability, so the view can test these
        // properties instead of checking types.
        ModelSourceBuffering = ModelSource as ICaptureModelSourceBuffering;
        ModelSourceWithConnection = ModelSource as ICaptureModelSourceWithConnection;
        ModelSourceInterval = ModelSource as ICaptureModelSourceInterval;
        
        if (ModelSourceInterval != null)
        {
            // The parent debug view model is passed on; for other sources IntervalVM stays null.
            IntervalVM = new CaptureModelSourceIntervalVM(modelSource, ModelSourceInterval);
        }
    }

    #endregion Constructors

    #region ICaptureSourceDebugViewVM Implementation

    public ICaptureModelSourceIntervalVM IntervalVM { get; }
    public ICaptureModelSource ModelSource { get; }
    public ICaptureModelSourceBuffering ModelSourceBuffering { get; }
    public ICaptureModelSourceWithConnection ModelSourceWithConnection { get; }
    public ICaptureModelSourceInterval ModelSourceInterval { get; }

    #endregion ICaptureSourceDebugViewVM Implementation

    #region IDisposable Implementation

    public void Dispose()
    {
        // Repeat calls return early; the flag is set in finally even if disposal throws.
        if (_isDisposed)
            return;

        try
        {
            _sub.Dispose();
            ((IDisposable)IntervalVM)?.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
    #endregion IDisposable Implementation

}
