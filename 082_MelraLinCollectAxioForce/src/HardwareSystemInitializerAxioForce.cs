/*
 * Adapts the AxioForce SDK loader to the hardware-system initializer; initialization succeeds only
 * when the loader does, and otherwise reports the loader's error text.
 */
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Utils.Rx;

namespace MelraLin.Collect.AxioForce;

/// <summary>
/// Initializes the AxioForce hardware system subsystem.
/// </summary>
public sealed class HardwareSystemInitializerAxioForce : HardwareSystemInitializerBase
{
    private readonly AxioForceDllLoader _dllLoader;

    public HardwareSystemInitializerAxioForce(AxioForceDllLoader dllLoader)
    {
        _dllLoader = dllLoader ?? throw new ArgumentNullException(nameof(dllLoader));
    }

    protected override bool InitializeInternal()
    {
        if (!_dllLoader.Initialize())
        {
            // Only a null LoadError gets the fixed message; an empty one is kept as is.
            Error = _dllLoader.LoadError ?? "AxioForce SDK not available";
            return false;
        }

        Error = string.Empty;
        return true;
    }
}
