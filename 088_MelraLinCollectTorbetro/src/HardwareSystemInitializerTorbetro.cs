using MelraLin.Collect.Core;

namespace MelraLin.Collect.Torbetro;

/// <summary>
/// The HardwareSystemInitializerTorbetro class implements the IHardwareSystemInitializer interface
/// so as to initialize a Torbetro hardware system.
/// </summary>
/// <remarks>
/// Use the Initialize method to initialize the hardware system with the Torbetro service.
/// The constructor requires a TorbetroDllLoader dependency to load the TorbetroSDK DLL prior to initialization.
/// </remarks>
public sealed class HardwareSystemInitializerTorbetro : HardwareSystemInitializerBase
{
    private readonly TorbetroDllLoader _torbetroDllLoader;

    /// <summary>
    /// The constructor of the HardwareSystemInitializerTorbetro class.
    /// The constructor will store the TorbetroDllLoader object in a member variable for later use in the Initialize method.
    /// </summary>
    public HardwareSystemInitializerTorbetro(TorbetroDllLoader torbetroDllLoader)
    {
        _torbetroDllLoader = torbetroDllLoader ?? throw new ArgumentNullException(nameof(torbetroDllLoader));
    }

    /// <inheritdoc />
    protected override bool InitializeInternal()
    {
        // The DLL has to load before IsSdkAvailable is called. Either failure sets the same Error
        // text and returns false.
        if (!_torbetroDllLoader.Initialize())
        {
            Error = "Torbetro SDK not available";
            return false;
        }
        var result = TorbetroSdk.IsSdkAvailable();
        // Error is cleared on success, so a message from an earlier failed attempt is not left
        // behind.
        Error = result ? string.Empty : "Torbetro SDK not available";
        return result;
    }
}
