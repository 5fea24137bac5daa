/*
 * Settings user-control code-behind: the constructor builds the control tree declared in the
 * control's XAML.
 */
using System.Windows;
using System.Windows.Controls;
using TelnoRen.Common;
using TelnoRen.Utilities;

namespace TelnoRen.Present.GUI.UserControls.Menu
{
    public partial class YouTubeSettingsUserControl
    {
        public YouTubeSettingsUserControl()
        {
            InitializeComponent();
        }
    }
}
