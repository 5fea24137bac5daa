using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.Utils.Types;

namespace MelraLin.Video.ML.MotionCapture;

public sealed partial class MotionCaptureFilteringLive
{
    private static readonly int KeypointCount = Enum.GetValues<Halpe26Keypoint>().Length;

    private readonly Dictionary<Halpe26Keypoint, Vector3> _lastRawPosition;
    private readonly Dictionary<Halpe26Keypoint, Vector3> _lastFilteredPosition;
    private readonly Dictionary<Halpe26Keypoint, Vector3> _lastVelocity;
    private readonly Dictionary<Halpe26Keypoint, int> _staleFrameCounters;

    public readonly record struct LiveFilterConfig(
        double MinCutoff = 2,
        double Beta = 0.005,
        bool UsePrediction = true,
        int FilterResetThreshold = 5)
    {
        public static LiveFilterConfig Default { get; } = new(2, 0.005, true, 5);
        public double VelocityCutoff { get; } = MinCutoff * 2;
    }

    private LiveFilterConfig _config;
    private TimeSpan _lastTimestamp;

    public MotionCaptureFilteringLive(LiveFilterConfig config)
    {
        _config = config;
        _lastRawPosition = new Dictionary<Halpe26Keypoint, Vector3>(KeypointCount);
        _lastFilteredPosition = new Dictionary<Halpe26Keypoint, Vector3>(KeypointCount);
        _lastVelocity = new Dictionary<Halpe26Keypoint, Vector3>(KeypointCount);
        _staleFrameCounters = new Dictionary<Halpe26Keypoint, int>(KeypointCount);
    }

    public Dictionary<Halpe26Keypoint, Vector3?> FilterMotionCaptureData(Dictionary<Halpe26Keypoint, Position> data,
        float jointConfidenceThreshold, TimeSpan currentTimestamp)
    {
        var result = new Dictionary<Halpe26Keypoint, Vector3?>(data.Count);

        var deltaTime = (currentTimestamp - _lastTimestamp).TotalSeconds;
        if (deltaTime <= 0 && _lastTimestamp.TotalSeconds > 0)
        {
            foreach (var kvp in _lastFilteredPosition) result.Add(kvp.Key, kvp.Value);
            return result;
        }

        foreach (var kvp in data)
        {
            var filtered = FilterPosition(kvp.Key, kvp.Value, deltaTime, jointConfidenceThreshold);
            result.Add(kvp.Key, filtered);
        }

        _lastTimestamp = currentTimestamp;
        return result;
    }

    private static double CalculateAlpha(double cutoff, double deltaTime)
    {
        var tau = 1.0 / (2 * Math.PI * cutoff);
        return 1.0 / (1.0 + tau / deltaTime);
    }
}
