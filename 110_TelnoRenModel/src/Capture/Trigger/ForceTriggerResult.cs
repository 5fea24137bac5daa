/*
 * Carries the statistics of one force window: the last frame, the mean force, its standard
 * deviation, that deviation as a percentage, and the centre-of-pressure spread per axis. The full
 * constructor is filled by the windowed analysis, while the one-argument constructor leaves
 * LastFrame null and every number zero, which the detection code uses as an empty result. ToString
 * writes a multi-line dump for logging.
 */
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using UnitsNet;

namespace TelnoRen.Model.Capture.Trigger;

public sealed class ForceTriggerResult
{
    public ForceTriggerResult(ForceSample? lastFrame, double factor, bool success, double average,
        double standardDeviation, double standardDeviationCopX, double standardDeviationCopY)
    {
        LastFrame = lastFrame;
        Factor = factor;
        Success = success;
        Average = average;
        StandardDeviation = standardDeviation;
        StandardDeviationCenterOfPressureX = standardDeviationCopX;
        StandardDeviationCenterOfPressureY = standardDeviationCopY;
    }

    public ForceTriggerResult(bool success)
    {
        Success = success;
    }

    /// <summary>
    /// Null for results built with the one-argument constructor.
    /// </summary>
    public ForceSample? LastFrame { get; }

    /// <summary>
    /// Standard deviation divided by Average, times 100.
    /// </summary>
    public double Factor { get; }

    public bool Success { get; }

    public double Average { get; }

    public double StandardDeviation { get; }

    public double StandardDeviationCenterOfPressureX { get; }

    public double StandardDeviationCenterOfPressureY { get; }

    public override string ToString()
    {
        var builder = new System.Text.StringBuilder();
        builder.AppendLine("--- ForceTriggerResult ---");
        builder.AppendLine($"Success: {Success}");
        builder.AppendLine($"Average: {Average}");
        builder.AppendLine($"Standard Deviation: {StandardDeviation}");
        builder.AppendLine($"Standard Deviation, CoP X: {StandardDeviationCenterOfPressureX}");
        builder.AppendLine($"Standard Deviation, CoP Y: {StandardDeviationCenterOfPressureY}");
        builder.AppendLine($"Factor: {Factor}");
        builder.AppendLine($"Last frame, timespan: {LastFrame?.Time.Milliseconds} ms");
        builder.AppendLine($"Last frame, data: {LastFrame}");
        return builder.ToString();
    }
}
