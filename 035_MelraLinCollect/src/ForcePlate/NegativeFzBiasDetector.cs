using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using UnitsNet;

namespace MelraLin.Collect.ForcePlate;

/// <summary>
/// Detects sustained negative force plate vertical force bias in a live sample stream.
/// </summary>
public sealed class NegativeFzBiasDetector
{
    /// <summary>
    /// Minus 2 kilogram-force, about -19.6 N; the vertical component must stay strictly below this.
    /// </summary>
    static readonly Force NegativeFzThreshold = Force.FromKilogramsForce(-2.0);
    static readonly float NEGATIVE_FZ_THRESHOLD_N = (float)NegativeFzThreshold.Newtons;
    static readonly TimeSpan SustainedDuration = TimeSpan.FromSeconds(1.0);

    bool _belowThreshold;
    TimeSpan _belowSinceSampleTime;
    bool _latched;

    /// <summary>
    /// Evaluates a batch of samples in order.
    /// </summary>
    /// <returns><see langword="true" /> when the sustained threshold crossing is first reached; otherwise <see langword="false" />.</returns>
    public bool Observe(IReadOnlyList<RawForceSample> frames)
    {
        if (frames is null) return false;

        for (int i = 0; i < frames.Count; i++)
        {
            RawForceSample sample = frames[i];
            // Index 2 is read as the vertical force.
            float fz = (float)sample[2];
            TimeSpan sampleTime = sample.Time;

            if (fz < NEGATIVE_FZ_THRESHOLD_N)
            {
                if (!_belowThreshold)
                {
                    // The first sample below the threshold only starts the timer; it can never
                    // trigger on its own.
                    _belowThreshold = true;
                    _belowSinceSampleTime = sampleTime;
                    continue;
                }

                // Once reported, a stretch below the threshold does not report again until force
                // rises back to or above the threshold.
                if (_latched) continue;

                TimeSpan belowDuration = sampleTime - _belowSinceSampleTime;

                // Example: below-threshold start at 0.2 s triggers on the first sample at 1.2 s or
                // later.
                if (belowDuration < SustainedDuration) continue;

                _latched = true;
                return true;
            }

            // Any sample at or above the threshold ends the stretch and rearms the detector.
            _belowThreshold = false;
            _latched = false;
        }

        return false;
    }

    /// <summary>
    /// Clears the detector state.
    /// </summary>
    public void Reset()
    {
        _belowThreshold = false;
        _belowSinceSampleTime = TimeSpan.Zero;
        _latched = false;
    }
}
