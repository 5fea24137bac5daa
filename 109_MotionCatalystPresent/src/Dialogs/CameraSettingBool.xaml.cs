/*
 * Code-behind that only loads the control's XAML layout and holds no state or handlers.
 */
using TelnoRen.ViewModel.Interfaces;
using System.Windows;
using System.Windows.Controls;

namespace MotionCatalyst.Present.Dialogs 
{ 
    public sealed partial class CameraSettingBool : UserControl
    {
        public CameraSettingBool()
        {
            InitializeComponent(); 
        }
    }
}
