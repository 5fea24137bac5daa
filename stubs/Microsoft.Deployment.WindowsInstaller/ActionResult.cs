// Stand-in for Microsoft.Deployment.WindowsInstaller (WiX 3 DTF): what a custom action tells the
// installer.
namespace Microsoft.Deployment.WindowsInstaller
{
    public enum ActionResult
    {
        Success,
        Failure,
    }
}
