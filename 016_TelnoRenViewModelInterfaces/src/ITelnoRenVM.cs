using TelnoRen.ViewModel.Interfaces.Menu;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Interfaces;

/// <summary>
/// Top-level program VM holding dialogs, settings, menus and devices.
/// </summary>
public interface ITelnoRenVM : IDialogVM, IDisposable
{
    /// <summary>
    /// Current, top level, eg, MultiView (Analysis screen), View (feedback), H (Help), K (Key/Quick Start), s (stack), b (library)
    /// </summary>
    IDialogsVM Dialogs { get; }

    /// <summary>
    /// ActiveScreenStateVM holds the VM for this state and may be null.
    /// </summary>
    TelnoRenProgramStateEnum ActiveScreenState { get; }

    /// <summary>
    /// Typed as object because each screen state has its own VM type.
    /// </summary>
    object? ActiveScreenStateVM { get; }

    ISettingsVM Settings { get; }

    /// <summary>
    /// Call to perform top level menu actions
    /// </summary>
    IMainMenuVM MainMenu { get; }
    
    /// <summary>
    /// All devices found on device updates
    /// </summary>
    IListOfVideoDevicesVM ListOfVideoDevices { get; }

    /// <summary>
    /// Title of the program window on window distro
    /// </summary>
    string MainWindowTitle { get; }
    
    IToastVM ToastVM { get; }

    /// <summary>
    /// Some type of database error
    /// </summary>
    event Action<string> DataBaseError;

    /// <summary>
    /// Requests that the application exits
    /// </summary>
    void RequestExitApplication(object sender);
}
