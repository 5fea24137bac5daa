/*
 * Pairs a camera matrix with distortion coefficients and lets callers check whether both are
 * missing, empty or all default.
 */
using TelnoRen.Utilities;

namespace MelraLin.Video.Core;

public sealed record LensIntrinsicsCorrectFilter(double[] CameraMatrix, double[] DistortionCoefficients)
{

    public double[] CameraMatrix { get; init; } = CameraMatrix;
    public double[] DistortionCoefficients { get; init; } = DistortionCoefficients;

    public bool IsInvalid()
    { 
        // Invalid only when both arrays fail together, so one populated array keeps the filter
        // valid.
        return (CameraMatrix == null && DistortionCoefficients == null) ||
                (CameraMatrix.IsNullEmptyOrAllDefault() && DistortionCoefficients.IsNullEmptyOrAllDefault());
    }
}
