using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MotionCatalyst.Settings.Hardware;
using UnitsNet;

namespace TelnoRen.Model.Hardware.ForcePlate;

/// <summary>
/// Factory and simulator implementations for force plate simulation settings.
/// </summary>
public static class ForcePlateSimulators
{
    /// <summary>
    /// Creates a simulator from settings. The returned simulator is stateless apart from optional random; safe for concurrent use.
    /// </summary>
    /// <param name="settings">The simulation settings controlling mode and parameters.</param>
    /// <returns>A simulator that produces six-channel float data per sample time.</returns>
    public static IForcePlateSimulator FromSettings(SimulatedForcePlateSettings settings)
    {
        // A null settings object throws ArgumentNullException before the mode switch is reached.
        ArgumentNullException.ThrowIfNull(settings);
        return settings.Mode switch
        {
            ForcePlateSimulationMode.NoLoad => new NoLoadSimulator(),
            ForcePlateSimulationMode.StaticStanding => new StaticSimulator(settings),
            ForcePlateSimulationMode.RandomLegacy => new RandomSimulator(),
            ForcePlateSimulationMode.SinusoidalAllChannels => new SinusoidalAllChannelsSimulator(settings),
            ForcePlateSimulationMode.SinusoidalZWithMass => new SinusoidalZWithMassSimulator(settings),
            _ => throw new ArgumentOutOfRangeException(nameof(settings.Mode))
        };
    }

    /// <summary>
    /// No-load mode: zero force on all channels.
    /// </summary>
    sealed class NoLoadSimulator : IForcePlateSimulator
    {
        /// <summary>
        /// Each call returns a new array, so callers may change it.
        /// </summary>
        public float[] GetChannels(TimeSpan elapsed) => new float[6];
    }

    /// <summary>
    /// Static mode, single foot: constant load at a configured center of pressure position.
    /// </summary>
    sealed class StaticSimulator : IForcePlateSimulator
    {
        private readonly float[] _channels;

        public StaticSimulator(SimulatedForcePlateSettings settings)
        {
            var totalForce = Force.FromKilogramsForce(settings.MassKg);
            var forceX = Force.Zero;
            var forceY = Force.Zero;
            var torqueZ = Torque.Zero;
            var copMoments = new Length2d(Length.FromMeters(settings.CopXMeters), Length.FromMeters(settings.CopYMeters));
            var mass = Mass.FromKilograms(settings.MassKg);
            ForcePlateHelper.CalculateMomentsFromCopAndForces(mass, copMoments, Length.Zero, forceX, forceY, out var moment1, out var moment2);
            ForcePlateHelper.TransformCoordinateSystemFromTelnoRenToTorbetro(ref forceX, ref forceY, ref moment1, ref moment2);

            // The layout is Fx, Fy, Fz, moment, moment, Tz. The vertical force is body weight in
            // newtons.
            _channels =
            [
                (float)forceX.Newtons,
                (float)forceY.Newtons,
                (float)totalForce.Newtons,
                (float)moment1.NewtonMeters,
                (float)moment2.NewtonMeters,
                (float)torqueZ.NewtonMeters,
            ];
        }

        /// <summary>
        /// A copy is returned so callers cannot change the cached constant channels.
        /// </summary>
        public float[] GetChannels(TimeSpan elapsed) => (float[])_channels.Clone();
    }

    /// <summary>
    /// Random mode: each call returns fresh uniform random values in legacy ranges.
    /// Supports an optional seed for reproducible sequences (e.g. in tests).
    /// </summary>
    internal sealed class RandomSimulator : IForcePlateSimulator
    {
        /// <summary>
        /// Each thread gets its own Random because a shared Random is not thread-safe. It is
        /// created lazily on first use.
        /// </summary>
        [ThreadStatic]
        private static Random? _threadStaticRandom;
        private readonly Random? _seededRandom;

        private static Random ThreadRng => _threadStaticRandom ??= new Random();
        /// <summary>
        /// A seeded instance is shared across threads, so concurrent calls with a seed use one
        /// Random.
        /// </summary>
        private Random Rng => _seededRandom ?? ThreadRng;

        /// <summary>
        /// Creates a random simulator. Pass <paramref name="seed"/> for a reproducible sequence; otherwise uses a thread-local instance.
        /// </summary>
        /// <param name="seed">Optional seed for reproducible random sequence (e.g. in tests). Null uses the thread-local instance.</param>
        public RandomSimulator(int? seed = null)
        {
            if (seed.HasValue)
                _seededRandom = new Random(seed.Value);
        }

        public float[] GetChannels(TimeSpan elapsed)
        {
            // The ranges are Fx and Fy in [-50, 50), Fz in [200, 1000), Tx and Ty in [-10, 10),
            // and Tz in [-2, 2).
            return new float[]
            {
                (float)(Rng.NextDouble() * 100 - 50), (float)(Rng.NextDouble() * 100 - 50), (float)(Rng.NextDouble() * 800 + 200),
                (float)(Rng.NextDouble() * 20 - 10), (float)(Rng.NextDouble() * 20 - 10), (float)(Rng.NextDouble() * 4 - 2)
            };
        }
    }

    /// <summary>
    /// Sinusoidal with the same value and phase on all six channels.
    /// </summary>
    sealed class SinusoidalAllChannelsSimulator : IForcePlateSimulator
    {
        private readonly double _amplitude;
        private readonly double _omega;   // 2π * frequencyHz

        public SinusoidalAllChannelsSimulator(SimulatedForcePlateSettings settings)
        {
            _amplitude = settings.AmplitudeNewtons;
            _omega = 2 * Math.PI * settings.FrequencyHz;
        }

        public float[] GetChannels(TimeSpan elapsed)
        {
            // The elapsed time drives the phase, so the output depends only on time and not on how
            // often the method is called.
            var v = (float)(_amplitude * Math.Sin(_omega * elapsed.TotalSeconds));
            return [v, v, v, v, v, v];
        }
    }

    /// <summary>
    /// Sinusoidal in Z only on top of mass*g; negative values are clamped to zero since a plate cannot be pulled on.
    /// </summary>
    sealed class SinusoidalZWithMassSimulator : IForcePlateSimulator
    {
        private readonly double _baseForceN;
        private readonly double _amplitudeN;
        private readonly double _omega;

        public SinusoidalZWithMassSimulator(SimulatedForcePlateSettings settings)
        {
            _baseForceN = Mass.FromKilograms(settings.MassKg).Kilograms * 9.80665;
            _amplitudeN = Force.FromKilogramsForce(settings.AmplitudeKgf).Newtons;
            _omega = 2 * Math.PI * settings.FrequencyHz;
        }

        public float[] GetChannels(TimeSpan elapsed)
        {
            var fz = (float)(_baseForceN + _amplitudeN * Math.Sin(_omega * elapsed.TotalSeconds));
            // Clamping keeps the vertical force at zero or above whenever the amplitude is larger
            // than the weight.
            fz = Math.Max(0f, fz); // a plate cannot pull; at zero-force baseline only the sin>0 part is applied
            return [0, 0, fz, 0, 0, 0];
        }
    }
}
