/*
 * Code-behind for a WPF window; its constructor only loads the XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace TelnoRen.Present.GUI
{
    public partial class CameraConnectedDialog : Window
    {
        public CameraConnectedDialog()
        {
            this.InitializeComponent();
        }
    }
}
