using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.Utils.Types;

namespace MelraLin.Video.ML.MotionCapture;

public sealed partial class MotionCaptureFilteringLive
{
    /// <summary>
    /// One-euro filter of one joint. A joint below <paramref name="jointConfidenceThreshold"/> (or all zero, i.e. not
    /// detected) keeps its last filtered position, moved on by its last velocity when prediction is on, until it has
    /// been missing for more than <see cref="LiveFilterConfig.FilterResetThreshold"/> frames: then the joint's filter
    /// is reset and null is returned. The first detection of a joint (or one after a reset) is taken as it is.
    /// </summary>
    private Vector3? FilterPosition(Halpe26Keypoint keypoint, Position position, double deltaTime, float jointConfidenceThreshold)
    {
        var raw = new Vector3(position.X, position.Y, position.Z);
        bool detected = position.Confidence >= jointConfidenceThreshold && !(position.X == 0 && position.Y == 0 && position.Z == 0);

        if (!detected)
        {
            if (!_lastFilteredPosition.TryGetValue(keypoint, out var lastFiltered))
            {
                return null;
            }

            var staleFrames = _staleFrameCounters.GetValueOrDefault(keypoint) + 1;
            if (staleFrames > _config.FilterResetThreshold)
            {
                ResetJoint(keypoint);
                return null;
            }

            _staleFrameCounters[keypoint] = staleFrames;
            if (_config.UsePrediction && deltaTime > 0 && _lastVelocity.TryGetValue(keypoint, out var lastVelocity))
            {
                lastFiltered += lastVelocity * deltaTime;
                _lastFilteredPosition[keypoint] = lastFiltered;
            }

            return lastFiltered;
        }

        _staleFrameCounters[keypoint] = 0;
        if (!_lastFilteredPosition.TryGetValue(keypoint, out var previousFiltered) || deltaTime <= 0)
        {
            _lastRawPosition[keypoint] = raw;
            _lastFilteredPosition[keypoint] = raw;
            _lastVelocity[keypoint] = Vector3.Zero;
            return raw;
        }

        // The speed is smoothed with its own fixed cutoff; the faster the joint moves, the higher the position cutoff,
        // so fast motion lags less and slow motion jitters less.
        var rawVelocity = (raw - _lastRawPosition[keypoint]) / deltaTime;
        var previousVelocity = _lastVelocity.GetValueOrDefault(keypoint);
        var velocity = previousVelocity + CalculateAlpha(_config.VelocityCutoff, deltaTime) * (rawVelocity - previousVelocity);

        var cutoff = _config.MinCutoff + _config.Beta * velocity.Length();
        var filtered = previousFiltered + CalculateAlpha(cutoff, deltaTime) * (raw - previousFiltered);

        _lastRawPosition[keypoint] = raw;
        _lastFilteredPosition[keypoint] = filtered;
        _lastVelocity[keypoint] = velocity;
        return filtered;
    }

    private void ResetJoint(Halpe26Keypoint keypoint)
    {
        _lastRawPosition.Remove(keypoint);
        _lastFilteredPosition.Remove(keypoint);
        _lastVelocity.Remove(keypoint);
        _staleFrameCounters.Remove(keypoint);
    }
}
