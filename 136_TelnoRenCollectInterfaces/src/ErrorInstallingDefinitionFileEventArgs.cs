/*
 * Event arguments carrying a definition file install result; unlike the readonly fields elsewhere,
 * this field stays writable after construction.
 */
using System;

namespace TelnoRen.Collect.Interfaces
{
    public class ErrorInstallingDefinitionFileEventArgs : EventArgs
    {
        public InstallDefinitionFileResult InstallResult;

        public ErrorInstallingDefinitionFileEventArgs(InstallDefinitionFileResult installResult)
        {
            InstallResult = installResult;
        }
    }
}
