/*
 * Code-behind for a WPF user control whose only code is a constructor that loads its XAML-defined
 * content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace TelnoRen.Present.GUI.UserControls
{
    public partial class VideoScrollerControl : UserControl
    {
        public VideoScrollerControl()
        {
            // Required to initialize variables
            InitializeComponent();
        }
    }
}
