/*
 * Evaluates a station state into a capture eligibility result.
 */
namespace TelnoRen.Model.Interfaces.Station;

public interface ICaptureEligibilityPolicy
{
    CaptureEligibilityResult Evaluate(StationState state);
}
