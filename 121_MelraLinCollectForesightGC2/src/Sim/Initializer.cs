using MelraLin.Collect.Core;
using MelraLin.Collect.ForesightGC2.FlightEquationLib;

namespace MelraLin.Collect.ForesightGC2.Sim;

/// <summary>
/// Provides initialization logic for launch monitor hardware systems that require FlightEquationLib to be loaded.
/// </summary>
/// <remarks>This class extends <see cref="HardwareSystemInitializerBase"/> to handle the specific initialization
/// process for hardware systems that depend on FlightEquationLib. It is typically used as part of a larger hardware
/// system initialization framework, and should be instantiated and used when FlightEquationLib is required for proper
/// operation of the launch monitor.</remarks>
public sealed class Initializer : HardwareSystemInitializerBase
{
    /// <inheritdoc />
    protected override bool InitializeInternal()
    {
        // Initialization succeeds only if the flight equation library loads; the result drives
        // Initialized and hence IsAvailable.
        return FlightEquationLibLoader.Load();
    }
}
