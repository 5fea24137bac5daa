using System.Reactive.Linq;
using MelraLin.Utils.Types.Extensions;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;

namespace MelraLin.Video.ML.MotionCapture;

public sealed class MotionCaptureEncodingModel : IMotionCaptureModel
{
    private readonly IMotionCaptureService _motionCaptureService;

    public MotionCaptureEncodingModel(IMotionCaptureService motionCaptureService)
    {
        _motionCaptureService = motionCaptureService;
        IsLongLoading = IsLoading.Throttle(10.s());
    }

    public IObservable<bool> IsLoading => _motionCaptureService.IsLoading;

    public IObservable<bool> IsLongLoading { get; }

}
