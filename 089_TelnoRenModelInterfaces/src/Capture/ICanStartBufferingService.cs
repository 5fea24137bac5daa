/*
 * Checks made before buffering: two take the capture source list, one takes no input.
 */
namespace TelnoRen.Model.Interfaces.Capture;

public interface ICanStartBufferingService
{
    void PreBufferingCheck(IReadOnlyList<ICaptureModelSource> captureSourcesItems);
    void CheckCaptureSetup(IReadOnlyList<ICaptureModelSource> captureSourcesItems);
    void CheckCaptureEligibility();
}
