/*
 * Lists the dialogs the application can show, from session end and license screens to message
 * boxes, a wait indicator and directory browsing.
 */
namespace TelnoRen.Common
{
    public enum TelnoRenDialogsEnum
    {
        EndSession,
        License,
        DebugViewer,
        UserChoice,
        LightingControlConfiguration,
        SensorPlateConfiguration,
        FileBrowser,
        NewVersionAvailable,
        Connectivity,
        CloseConnectivity,
        Info,
        Warning,
        Error,
        Question,
        PleaseWait,
        FreeTrial,
        BrowseDirectory,
    }
}
