/*
 * WPF user control code-behind whose only shown logic loads its paired XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

namespace TelnoRen.Present.GUI
{
    public partial class CameraSettingDouble : UserControl
    {
        public CameraSettingDouble()
        {
            InitializeComponent();
        }
    }
}
