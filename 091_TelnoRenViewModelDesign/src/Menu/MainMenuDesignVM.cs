/*
 * Supplies a main menu model with every child view model and the active view set to null and a
 * fixed title. The header and back button are shown, the close and exit buttons are hidden, and
 * the navigation methods do nothing. The ShowAbout event is never raised.
 */
using System;
using System.Windows.Input;
using MelraLin.WpfFramework.VM;
using MotionCatalyst.Settings;
using ReactiveUI;
using TelnoRen.Installation.Info;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Assessment;
using TelnoRen.ViewModel.Interfaces.Menu;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Users;

namespace TelnoRen.ViewModel.Design.Menu;

public class MainMenuDesignVM : IMainMenuVM, ICanCloseView
{
    public IStartupViewVM Startup => null;
    public ISelectStudentOrGroupVM SelectUserOrGroup => null;
    public ISettingsVM Settings => null;
    public ISelectTestSetVM SelectTestSet => null;
    public ISelectActivityVM SelectActivity => null;
    public IMessageCenterVM MessageCenter => null;
    public IHelpVM Help => null;
    public IBrandingVM Branding => null;
    public string Title => "Title View";
    public bool ShowHeader => true;
    public bool ShowBackButton => true;
    public bool ShowCloseButton => false;
    public bool ShowExitButton => false;
    /// <summary>
    /// These are expression-bodied, so each read of a command property creates a new no-op command,
    /// and two reads never return the same instance.
    /// </summary>
    public ICommand SettingsCommand => ReactiveCommand.Create((Action)(() => { }));
    public ICommand PrivacyCommand => ReactiveCommand.Create((Action)(() => { }));
    public ICommand HelpCommand => ReactiveCommand.Create((Action)(() => { }));
    public ICommand ImportCommand => ReactiveCommand.Create((Action)(() => { }));
    public ICommand ShowAboutDialogCommand => ReactiveCommand.Create((Action)(() => { }));
    public ICommand ExitCommand => ReactiveCommand.Create((Action)(() => { }));
    public ICommand BackViewCommand => ReactiveCommand.Create((Action)(() => { }));
    public object ActiveView => null;
    /// <summary>
    /// The only settable members are this flag and IsShown, and each starts true.
    /// </summary>
    public bool ShowWarningNewFeaturePrivacy { get; set; } = true;
    public void NavigateToStartupView()
    {
    }

    public void SelectUserAndChangeView(int? studentId, MenuViewEnum newView)
    {
    }

    /// <summary>
    /// Always true, so closing this view is never blocked.
    /// </summary>
    public bool CanCloseView => true;
    public event Action<IHelpVM> ShowAbout;
    public string ProductVersion => string.Empty;
    public bool IsShown { get; set; } = true;
}
