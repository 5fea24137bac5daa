/*
 * Code-behind for the camera settings panel, which lays out the camera sources list and warns that
 * the licensed camera limit is reached when its grid is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Itenso.Windows.Controls.ListViewLayout;
using TelnoRen.Present.Dialogs;

namespace TelnoRen.Present.Views.Menu
{
    public partial class CameraSettingsView : UserControl
    {
        public CameraSettingsView()
        {            
            InitializeComponent();
            
            // The instance is not stored, so only its construction against the list view matters
            // here.
            new ListViewLayoutManager(CameraSourcesListView);
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // This is shown on every left press on the grid; no camera count or license is checked
            // in this handler.
            MessageDialog.ShowInfoDialog(
                "Camera limit reached",
                "You have already enabled the maximum number of cameras that your license allows. To enable this camera, please disable another camera, or upgrade your license at www.telnoren.com"
                );
        }
    }
}
