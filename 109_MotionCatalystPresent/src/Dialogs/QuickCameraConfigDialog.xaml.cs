/*
 * Camera settings window whose Bind and Unbind attach nothing to the view model; its button click
 * closes the window without setting a dialog result.
 */
using System.Windows;
using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Managers;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace MotionCatalyst.Present.Dialogs;
public sealed partial class QuickCameraConfigDialog : CustomWindow, IBindWindow<IVideoDeviceConfigDialogVM>
{
    public QuickCameraConfigDialog()
    {
        InitializeComponent();
    }

    public void Bind(IVideoDeviceConfigDialogVM newVM)
    {
        
    }

    public void Unbind(IVideoDeviceConfigDialogVM oldVM)
    {
        
    }

    private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
