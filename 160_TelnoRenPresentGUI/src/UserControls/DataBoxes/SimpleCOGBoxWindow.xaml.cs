/*
 * Keeps one dialog window alive for reuse: closing is cancelled and turned into a hide, so
 * Activate can show the same instance again. Double-clicking the window toggles it between
 * maximized and normal size.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes
{
    public partial class SimpleCOGBoxWindow : TelnoRen.Present.Common.DialogWindow
    {
        public SimpleCOGBoxWindow()
        {
            InitializeComponent();
            this.Closing += new System.ComponentModel.CancelEventHandler(SimpleCOGBoxWindow_Closing);
            this.MouseDoubleClick += new MouseButtonEventHandler(SimpleCOGBoxWindow_MouseDoubleClick);
        }

        void SimpleCOGBoxWindow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = this.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        void SimpleCOGBoxWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling keeps the window usable, because a closed WPF window cannot be shown
            // again.
            e.Cancel = true;
            Deactivate();
        }


        public void Activate()
        {
            this.Show();
        }

        public void Deactivate()
        {
            this.Hide();
        }
    }
}
