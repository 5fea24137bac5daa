/*
 * Event arguments that carry an InstallDefinitionFileResult to handlers of a definition-file
 * installation error.
 */
using System;

namespace MelraLin.Collect.Core.PressurePad;

public sealed class ErrorInstallingDefinitionFileEventArgs : EventArgs
{
    public InstallDefinitionFileResult InstallResult;

    public ErrorInstallingDefinitionFileEventArgs(InstallDefinitionFileResult installResult)
    {
        InstallResult = installResult;
    }
}
