/*
 * Builds a state model and gather model pair for a capture interval and trigger time, optionally
 * overriding handedness.
 */
using MelraLin.MotionCatalyst.DomainModel.Protocol;
using MelraLin.Utils.Types;

namespace TelnoRen.Model.Interfaces.Capture;

public interface ITakeCaptureModelFactory
{
    (ITakeCaptureStateModel takeCaptureStateModel, ITakeGatherModel
      gatherModel) TryCreateNewCapture(
      TimeInterval captureTimeInterval,
      TimeSpan systemTriggerTime,
      Handedness? handednessOverride = null);
}
