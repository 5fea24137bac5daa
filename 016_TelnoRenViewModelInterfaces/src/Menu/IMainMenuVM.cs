/*
 * Main menu shell. It holds the sub-view-models for each menu area, the title, the product version
 * and flags for showing the back, close and exit buttons. Commands cover settings, privacy, help,
 * import, about, exit and back navigation. ActiveView is typed as object, so it can hold any of
 * the area view models. NavigateToStartupView and SelectUserAndChangeView drive navigation; the
 * latter takes a nullable student id together with the target view. ShowAbout hands an IHelpVM to
 * its subscribers.
 */
using System;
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
    bool IsShown { get; set; }

    void NavigateToStartupView();
    /// <summary>
    /// The student id is nullable, so a view change can be asked for without selecting any student.
    /// </summary>
    void SelectUserAndChangeView(int? studentId, MenuViewEnum newView);
    event Action<IHelpVM> ShowAbout;
}
