using System.Windows;
using System.Windows.Controls;
using TelnoRen.ViewModel.Interfaces;

namespace MotionCatalyst.Present.Dialogs;

/// <summary>
/// The library's online tab. Its controls bind to the view model; only the two password boxes, which cannot bind,
/// hand their text to it here.
/// </summary>
public sealed partial class SwingExplorerOnlineControl : UserControl
{
    public SwingExplorerOnlineControl()
    {
        InitializeComponent();
    }

    private void ExistingPasswordBoxPasswordChanged(object sender, RoutedEventArgs e)
    {
        if (DataContext is ISwingExplorerOnlineVM vm)
            vm.ExistingPassword = ExistingPasswordBox.Password;
    }

    private void NewPasswordBoxPasswordChanged(object sender, RoutedEventArgs e)
    {
        if (DataContext is ISwingExplorerOnlineVM vm)
            vm.NewPassword = NewPasswordBox.Password;
    }
}
