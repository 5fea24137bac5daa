/*
 * A window whose code-behind loads its XAML layout and closes the window when its close button's
 * click handler runs.
 */
using MelraLin.WpfFramework.Controls;
using System.Windows;

namespace MotionCatalyst.Present.Dialogs
{
    public sealed partial class RawDataExportConfigWindow : CustomWindow
    {
        public RawDataExportConfigWindow()
        {
            this.InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
