/*
 * Design-time debug view model for a capture source. It exposes one ModelSource and three typed
 * views of it, made with as-casts, plus a fixed interval view model created in the constructor.
 */
using MelraLin.Utils.Types;

using MelraLin.MotionCatalyst.DomainModel.Capture;
using MelraLin.MotionCatalyst.DomainModel.Video;

using TelnoRen.Model.Interfaces;

using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.DebugViewer;

using TimeInterval = MelraLin.Utils.Types.TimeInterval;

namespace TelnoRen.ViewModel.Design.DebugViewer;

public sealed class CaptureSourceDebugViewDesignVM : ICaptureSourceDebugViewVM
{
    public CaptureSourceDebugViewDesignVM()
    {
        IntervalVM = new CaptureSourceIntervalDesignVM();
    }

    public ICaptureModelSource ModelSource { get; set; }

    /// <summary>
    /// Each of these casts is evaluated on every read, so it follows ModelSource. It yields null
    /// when ModelSource is null or lacks that interface.
    /// </summary>
    public ICaptureModelSourceBuffering? ModelSourceBuffering => ModelSource as ICaptureModelSourceBuffering;
    
    public ICaptureModelSourceWithConnection? ModelSourceWithConnection => ModelSource as ICaptureModelSourceWithConnection;

    public ICaptureModelSourceInterval? ModelSourceInterval => ModelSource as ICaptureModelSourceInterval;

    /// <summary>
    /// The interval view model is created once in the constructor and is not tied to ModelSource.
    /// </summary>
    public ICaptureModelSourceIntervalVM IntervalVM { get; }
}
