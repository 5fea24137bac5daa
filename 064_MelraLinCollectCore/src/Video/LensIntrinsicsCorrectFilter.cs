namespace MelraLin.Collect.Core.Video;

/// <summary>
///     class for flattening camera distortion for wide angle cameras
/// </summary>
public sealed record LensIntrinsicsCorrectFilter(double[] CameraMatrix, double[] DistortionCoefficients, bool ShowGrid);
