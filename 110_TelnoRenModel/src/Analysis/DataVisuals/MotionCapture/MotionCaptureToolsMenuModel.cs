/*
 * Holds which motion-capture tool is active, starting at None. It also relays a parameterless
 * clean-up request to whoever subscribes to CleanMoCapDataVisualsRequest.
 */
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using MelraLin.Utils;
using MelraLin.Utils.Rx;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Analysis.DataVisuals.MotionCapture;

public class MotionCaptureToolsMenuModel : IMotionCaptureToolsMenuModel
{
    private bool _isDisposed;

    public void Dispose()
    {
        if (_isDisposed)
            return;

        try
        {
            _activeTool?.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    private readonly ObservableProperty<MotionCaptureToolsEnum> _activeTool = new(MotionCaptureToolsEnum.None);
    public IObservableProperty<MotionCaptureToolsEnum> ActiveTool => _activeTool;

    public void SetActiveTool(MotionCaptureToolsEnum motionCaptureTool)
    {
        _activeTool.OnNext(motionCaptureTool);
    }

    public event Action? CleanMoCapDataVisualsRequest;

    // Deactivate tools menu, remove all data visuals.
    public void RequestCleanMoCapDataVisuals()
    {
        // With no subscribers this does nothing, because of the null-conditional invoke.
        CleanMoCapDataVisualsRequest?.Invoke();
    }
}
