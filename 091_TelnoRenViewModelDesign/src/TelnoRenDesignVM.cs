/*
 * Acts as the top-level program view model for the designer. Every member is an auto-property with
 * no initial value, so the screen state is the enum's default and the optional view models are
 * null until set. Neither event is raised.
 */
using System;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Menu;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using MelraLin.WpfFramework.VM;

namespace TelnoRen.ViewModel.Design;

public sealed class TelnoRenDesignVM : ViewModelDialogReactiveBase, ITelnoRenVM
{
    #region ITelnoRenVM Members

    public IDialogsVM? Dialogs { get; set; }
    public TelnoRenProgramStateEnum ActiveScreenState { get; set; }
    public object? ActiveScreenStateVM { get; set; }
    public IMainMenuVM? MainMenu { get; set; }
    public ISettingsVM? Settings { get; set; }
    public IListOfVideoDevicesVM ListOfVideoDevices { get; set; }
    public string MainWindowTitle { get; set; }
    public IToastVM? ToastVM { get; set; }
    public event Action<TelnoRenProgramStateEnum>? ActiveScreenStateChanged;
    public event Action<string>? DataBaseError;

    /// <summary>
    /// Ignores the request, so design views cannot close the application.
    /// </summary>
    public void RequestExitApplication(object? sender)
    {
    }

    #endregion

    #region IDisposable Members

    /// <summary>
    /// Nothing is held that needs releasing.
    /// </summary>
    public void Dispose()
    {
    }

    #endregion
}
