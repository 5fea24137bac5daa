/*
 * Initializes a hardware system and exposes success, error text and warning text as ReactiveUI
 * properties.
 */
using ReactiveUI;

namespace MelraLin.Collect.Core {
    public interface IHardwareSystemInitializer : IReactiveObject {
        string? Error   { get; }
        string? Warning { get; }

        bool Initialized { get; }

        bool Initialize();
    }
}
