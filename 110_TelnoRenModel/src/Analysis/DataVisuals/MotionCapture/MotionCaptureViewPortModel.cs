/*
 * Ties the viewport's hit-test (mouse interaction) flag to the tools menu's active tool in both
 * directions. Choosing a tool turns hit testing on, returning to None turns it off, and turning
 * hit testing off here resets the tool to None. Transparency is a separate flag.
 */
using System.Reactive.Linq;
using DynamicData.Binding;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Analysis.DataVisuals.MotionCapture;

public class MotionCaptureViewPortModel : IMotionCaptureViewPortModel
{
    private bool _isDisposed;

    private readonly DisposableGroup _cds = new();
    private readonly IMotionCaptureToolsMenuModel _motionCaptureToolsMenuModel;

    private readonly ObservableProperty<bool> _isHitTestVisible = new(false);
    public IObservableProperty<bool> IsHitTestVisible => _isHitTestVisible;

    private readonly ObservableProperty<bool> _isTransparencyEnabled = new(false);
    public IObservableProperty<bool> IsTransparencyEnabled => _isTransparencyEnabled;

    public MotionCaptureViewPortModel(
        IMotionCaptureToolsMenuModel motionCaptureToolsMenuModel)
    {
        _motionCaptureToolsMenuModel = motionCaptureToolsMenuModel ?? throw new ArgumentNullException(nameof(motionCaptureToolsMenuModel));
        //
        // For convenience, activate hit test mode (mouse interaction) when the tool is activated. Will be deactivated on closed.
        //

        _motionCaptureToolsMenuModel.ActiveTool.CombineLatest(IsHitTestVisible, (activeTool, isHitTestVisible) => (activeTool, isHitTestVisible))
            .Subscribe(onNext =>
                    {
                        // Runs on every change of either source. The false test on the flag stops
                        // the true value set here from triggering another call when it comes back
                        // through CombineLatest.
                        if (onNext is { activeTool: not MotionCaptureToolsEnum.None, isHitTestVisible: false })
                            SetIsHitTestVisible(true);
                    })
            .AddTo(_cds);

        //
        // Deactivate hit test mode when the tool is closed.
        //

        _motionCaptureToolsMenuModel.ActiveTool.DistinctUntilChanged()
            .Skip(1)
            .Where(tool => tool == MotionCaptureToolsEnum.None)
            .Subscribe(_ =>
            {
                // Skip(1) drops the initial value, so only a later switch back to None clears the
                // flag. The subject is written directly, because the tool is already None.
                _isHitTestVisible.OnNext(false);
            })
            .AddTo(_cds);
    }

    public void SetIsHitTestVisible(bool value)
    {
        // Resetting the tool first fires the deactivation subscription, and the line below then
        // pushes false again.
        if (value == false)
            _motionCaptureToolsMenuModel.SetActiveTool(MotionCaptureToolsEnum.None);
        _isHitTestVisible.OnNext(value);
    }

    public void Dispose()
    {
        if (_isDisposed)
            return;

        try
        {
            // Subscriptions are disposed before the properties they write to.
            _cds.Dispose();
            _isHitTestVisible.Dispose();
            _isTransparencyEnabled.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public void SetIsTransparencyEnabled(bool value)
    {
        _isTransparencyEnabled.OnNext(value);
    }
}
