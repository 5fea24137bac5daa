/*
 * Turns simulator settings into an object that overwrites a caller-owned integer grid with one
 * synthetic pressure frame per call. FromSettings picks the implementation from Mode: an all-zero
 * plate, uniform noise, or a foot pattern drawn by FootPressureGenerator. None of them reads the
 * elapsed time, so frames change only through the settings or the random source.
 */
using MelraLin.Collect.Core.PressurePad;
using MotionCatalyst.Settings.Hardware;

namespace TelnoRen.Model.Hardware.PressurePad.Simulation;

public static class PressurePadSimulators
{
    /// <summary>
    /// Both arguments are checked before Mode is read, so layout must be non-null even for modes
    /// that never use it.
    /// </summary>
    public static IPressurePadSimulator FromSettings(SimulatedPressurePadSettings settings, IPressurePadLayout layout)
    {
        ArgumentNullException.ThrowIfNull(settings);
        ArgumentNullException.ThrowIfNull(layout);

        // An undefined Mode value, such as one cast from an integer, throws with the parameter
        // name Mode.
        return settings.Mode switch
        {
            PressurePadSimulationMode.None => new NoLoadSimulator(),
            PressurePadSimulationMode.Random => new RandomSimulator(),
            PressurePadSimulationMode.LeftFoot => new FootSimulator(FootPressureGenerator.FootSide.Left, layout, settings),
            PressurePadSimulationMode.RightFoot => new FootSimulator(FootPressureGenerator.FootSide.Right, layout, settings),
            PressurePadSimulationMode.BothFeet => new FootSimulator(FootPressureGenerator.FootSide.Both, layout, settings),
            _ => throw new ArgumentOutOfRangeException(nameof(settings.Mode))
        };
    }

    private sealed class NoLoadSimulator : IPressurePadSimulator
    {
        public void FillGrid(TimeSpan elapsed, int[,] grid)
        {
            Array.Clear(grid);
        }
    }

    private sealed class RandomSimulator : IPressurePadSimulator
    {
        public void FillGrid(TimeSpan elapsed, int[,] grid)
        {
            var rows = grid.GetLength(0);
            var cols = grid.GetLength(1);
            var rand = Random.Shared;
            for (var r = 0; r < rows; r++)
            {
                // The upper bound of Next is exclusive, so each cell gets a value from 0 to 255.
                for (var c = 0; c < cols; c++)
                    grid[r, c] = rand.Next(0, 256);
            }
        }
    }

    private sealed class FootSimulator : IPressurePadSimulator
    {
        private readonly FootPressureGenerator.FootSide _side;
        private readonly IPressurePadLayout _layout;
        private readonly SimulatedPressurePadSettings _settings;

        public FootSimulator(FootPressureGenerator.FootSide side, IPressurePadLayout layout, SimulatedPressurePadSettings settings)
        {
            _side = side;
            _layout = layout;
            _settings = settings;
        }

        /// <summary>
        /// Settings are read on each call rather than copied when the simulator is built, and the
        /// final argument 200 is passed unchanged.
        /// </summary>
        public void FillGrid(TimeSpan elapsed, int[,] grid)
        {
            // Clearing first means any cell the generator does not write reads zero instead of
            // keeping its value from the previous frame.
            Array.Clear(grid);
            FootPressureGenerator.Generate(
                grid,
                _layout,
                _side,
                _settings.CopXMeters,
                _settings.CopYMeters,
                _settings.StanceWidthMeters,
                _settings.FootLengthMeters,
                _settings.FootWidthMeters,
                _settings.OrientationDegrees,
                200);
        }
    }
}
