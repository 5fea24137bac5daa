/*
 * Initializer for the Zebris hardware system whose internal step always reports success.
 */
using MelraLin.Collect.Core;

namespace MelraLin.Collect.Zebris;

public sealed class HardwareSystemInitializerZebris :
    HardwareSystemInitializerBase
{
    #region Methods

    protected override bool InitializeInternal()
    {
        return true;
    }

    #endregion Methods
}
