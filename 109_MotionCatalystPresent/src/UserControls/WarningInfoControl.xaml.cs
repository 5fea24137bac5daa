/*
 * WPF user control code-behind that loads its XAML layout and passes a clicked hyperlink's
 * absolute target URI to a Start extension method.
 */
using System.Windows;
using TelnoRen.Utilities.Processes;
using System.Windows.Controls;
using System.Windows.Documents;

namespace MotionCatalyst.Present.UserControls
{
    public sealed partial class WarningInfoControl : UserControl
    {
        public WarningInfoControl()
        {
            InitializeComponent();
        }

        private void Hyperlink_OnClick(object sender, RoutedEventArgs e)
        {
            // Clicks raised by anything other than a Hyperlink are ignored.
            if (sender is not Hyperlink hyperlink) return;
            hyperlink.NavigateUri.AbsoluteUri.Start("");
        }
    }
}
