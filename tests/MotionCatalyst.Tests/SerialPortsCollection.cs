using Xunit;

namespace MotionCatalyst.Tests
{
    /// <summary>
    /// Tests that talk to a simulated device over a pseudo-terminal run one after another, apart from the rest.
    /// </summary>
    [CollectionDefinition("SerialPorts", DisableParallelization = true)]
    public sealed class SerialPortsCollection
    {
    }
}
