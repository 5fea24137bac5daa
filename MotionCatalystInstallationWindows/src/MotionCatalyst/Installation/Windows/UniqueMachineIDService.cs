using TelnoRen.Licensing;
using TelnoRen.Utilities.Licensing;

namespace MotionCatalyst.Installation.Windows
{
    /// <summary>
    /// The identifier of this machine as the operating system reports it (cryptographic machine
    /// GUID and BIOS identifier, read once per process by <see cref="UniqueMachineIDGenerator"/>).
    /// </summary>
    public sealed class UniqueMachineIDService : IUniqueMachineIDService
    {
        public string UniqueMachineIdentifier => UniqueMachineIDGenerator.UniqueMachineIdentifier;

        public string UniqueMachineIdentifierRaw => UniqueMachineIDGenerator.UniqueMachineIdentifierRaw;
    }
}
