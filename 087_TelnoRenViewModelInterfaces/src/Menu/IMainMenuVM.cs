/*
 * Declares the main menu view model, which takes part in closing through ICanCloseView. It holds a
 * child view model for each menu page, title and version text, visibility flags for the back,
 * close and exit buttons, and commands for the menu actions. ActiveView is typed as object, so any
 * page model can be the current one. Navigation goes through NavigateToStartupView or
 * SelectUserAndChangeView.
 */
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces.Assessment;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Users;

namespace TelnoRen.ViewModel.Interfaces.Menu;

public interface IMainMenuVM : ICanCloseView
{
    IStartupViewVM Startup { get; }
    ISelectStudentOrGroupVM SelectUserOrGroup { get; }
    ISettingsVM Settings { get; }
    ISelectTestSetVM SelectTestSet { get; }
    ISelectActivityVM SelectActivity { get; }

    IMessageCenterVM MessageCenter { get; }
    IHelpVM Help { get; }
    IBrandingVM Branding { get; }

    string Title { get; }

    bool ShowBackButton { get; }
    bool ShowCloseButton { get; }
    bool ShowExitButton { get; }

    string ProductVersion { get; }

    ICommand SettingsCommand { get; }
    ICommand PrivacyCommand { get; }
    ICommand HelpCommand { get; }
    ICommand ImportCommand { get; }
    ICommand ShowAboutDialogCommand { get; }
    ICommand ExitCommand { get; }
    ICommand BackViewCommand { get; }

    object ActiveView { get; }

    void NavigateToStartupView();

    /// <summary>
    /// studentId is nullable, so a change of view can be requested with no student selected.
    /// </summary>
    void SelectUserAndChangeView(int? studentId, MenuViewEnum newView);

    /// <summary>
    /// Subscribers receive the IHelpVM instance to show in the about dialog.
    /// </summary>
    event Action<IHelpVM> ShowAbout;
}
