/*
 * Names the dialogs the application can open, from library and capture through licensing to
 * new-version notices.
 */
namespace TelnoRen.ViewModel.Interfaces
{
    public enum TelnoRenDialogsEnum
    {
        Library,
        EndSession,
        License,
        Capture,
        DebugViewer,
	    UserChoice,
        LightingControlConfiguration,
        SensorPlateConfiguration,
        FileBrowser,
        NewVersionAvailable
    }
}
