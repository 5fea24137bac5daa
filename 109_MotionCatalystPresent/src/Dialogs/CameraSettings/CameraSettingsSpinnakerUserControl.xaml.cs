/*
 * Code-behind for a camera settings user control that holds no state or logic of its own and only
 * loads its XAML-defined content through InitializeComponent.
 */
using MotionCatalyst.Present.UserControls;
using TelnoRen.ViewModel.Interfaces.Dialogs;
using System.Windows;
using System.Windows.Controls;

namespace MotionCatalyst.Present.Dialogs.CameraSettings
{
    /// <summary>
    /// Interaction logic for CameraSettingsSpinnakerUserControl.xaml
    /// </summary>
    public sealed partial class CameraSettingsSpinnakerUserControl : UserControl
    {
        public CameraSettingsSpinnakerUserControl()
        {
            InitializeComponent();
        }
    }
}
