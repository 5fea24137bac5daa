// Stand-in for Microsoft.Deployment.WindowsInstaller (WiX 3 DTF): marks a public static method as an
// entry point the installer can call as a custom action.
using System;

namespace Microsoft.Deployment.WindowsInstaller
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CustomActionAttribute : Attribute
    {
    }
}
