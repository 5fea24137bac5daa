/*
 * Routes dialog requests from the test report mode view model to dialog classes, passing this
 * control to each. On every DataContext change the handlers are removed from the old view model's
 * HomeMenu and ObvaNexLogin objects and attached to the new one's. As a result, only the current
 * view model can open the end-session, login and ObvaNex dialogs through this control.
 */
namespace MotionCatalyst.Present.UserControls.TestReportMode;

using System.Windows;
using System.Windows.Controls;

using MelraLin.WpfFramework.Managers;


using MelraLin.MotionCatalyst.DomainModel;

using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Assessment;
using TelnoRen.ViewModel.Interfaces.Windows;

using MelraLin.WpfFramework;

using MotionCatalyst.Present.Dialogs;

public sealed partial class TestReportModeMenu
{
    /// <summary>
    /// Loads the XAML; menu content and actions come from the markup and its bound data
    /// context, and the end-session question and the online dialogs from the handlers below.
    /// </summary>
    public TestReportModeMenu()
    {
        this.InitializeComponent();
        DataContextChanged += ViewDataContextChanged;
    }

    private void ViewDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Detaching matters because a subscription keeps this control reachable from the old view
        // model, which could otherwise still open dialogs through a view that no longer shows it.
        if (e.OldValue is ITestReportModeVM oldViewModel)
        {
            oldViewModel.HomeMenu.ShowEndSessionDialog -= ShowEndSessionDialog;
            oldViewModel.ObvaNexLogin.ShowLoginDialogAsync -= ShowLoginDialogAsync;
            oldViewModel.ObvaNexLogin.ShowObvaNexDialog -= ShowObvaNexDialog;
        }
        // A DataContext that is not an ITestReportModeVM leaves the control with no handlers
        // attached.
        if (e.NewValue is ITestReportModeVM newViewModel)
        {
            newViewModel.HomeMenu.ShowEndSessionDialog += ShowEndSessionDialog;
            newViewModel.ObvaNexLogin.ShowLoginDialogAsync += ShowLoginDialogAsync;
            newViewModel.ObvaNexLogin.ShowObvaNexDialog += ShowObvaNexDialog;
        }
    }

    /// <summary>
    /// The end-session answer reaches the view model through the callback rather than through a
    /// return value.
    /// </summary>
    private void ShowEndSessionDialog(IEndSessionDialogVM vm, Action<EndSessionResultEnum> callback)
        => EndSessionDialog.Ask(this, vm, callback);

    /// <summary>
    /// Returns the dialog's Task so the view model can await the login dialog.
    /// </summary>
    private Task ShowLoginDialogAsync(IObvaNexLoginDialogVM vm) => ObvaNexLoginDialog.ShowAsync(this, vm);

    private void ShowObvaNexDialog(IObvaNexDialogVM vm) => ObvaNexDialog.Show(this, vm);
}
