/*
 * Root application view model: dialog management, the active screen state with its view model
 * typed only as object, settings, main menu, video device list, window title, toasts, a database
 * error event and an exit request.
 */
using MelraLin.WpfFramework.VM;

namespace TelnoRen.ViewModel.Interfaces;

public interface ITelnoRenVM : IDialogVM, IDisposable
{
    /// <summary>
    ///     Manages active dialog VMs
    /// </summary>
    IDialogsVM Dialogs { get; }

    TelnoRenProgramStateEnum ActiveScreenState { get; }

    object ActiveScreenStateVM { get; }

    /// <summary>
    ///     User settings UI
    /// </summary>
    Settings.ISettingsVM Settings { get; }

    Menu.IMainMenuVM MainMenu { get; }

    Settings.Camera.IListOfVideoDevicesVM ListOfVideoDevices { get; }

    string MainWindowTitle { get; }

    event Action<string> DataBaseError;

    void RequestExitApplication(object sender);

    IToastVM ToastVM { get; }
}
