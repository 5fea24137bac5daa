/*
 * WPF code-behind whose constructor only loads the view's XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using TelnoRen.Common;
using TelnoRen.Common.Units;

namespace TelnoRen.Present.GUI
{
    public partial class DataBoxForeSightLaunchMonitorView
    {   
        public DataBoxForeSightLaunchMonitorView()
        {
            // Loads the XAML markup; named elements are null until this call completes.
            InitializeComponent();
        }
    }
}
