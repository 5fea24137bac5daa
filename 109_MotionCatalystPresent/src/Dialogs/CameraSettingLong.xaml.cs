/*
 * Code-behind that only loads this control's XAML layout, with no state or handlers.
 */
using System.Windows;
using System.Windows.Controls;
using TelnoRen.ViewModel.Interfaces;

namespace MotionCatalyst.Present.Dialogs 
{ 
    public sealed partial class CameraSettingLong
    {
        public CameraSettingLong()
        {
            InitializeComponent(); 
        }
    }
}
