/*
 * A window shown when a device disconnects. It meets the binding interface with empty Bind and
 * Unbind, so it accepts the connectivity view model but wires no events or state from code here.
 */
using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Managers;
using TelnoRen.ViewModel.Interfaces;
using System.Windows;
using System.Diagnostics.CodeAnalysis;
using System.CodeDom.Compiler;
using System.Windows.Markup;


namespace MotionCatalyst.Present.Dialogs
{
    /// <summary>
    /// Interaction logic for DeviceDisconnectedDialog.xaml
    /// </summary>
    public partial class DeviceDisconnectedDialog : CustomWindow, IBindWindow<IConnectivityDialogVM>
    {
        public DeviceDisconnectedDialog()
        {
            InitializeComponent();
        }

        public void Bind(IConnectivityDialogVM viewModel)
        {
        }

        public void Unbind(IConnectivityDialogVM viewModel)
        {
        }
    }
}
