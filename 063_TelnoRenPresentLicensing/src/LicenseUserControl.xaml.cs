/*
 * Code-behind that loads the control's XAML and turns the routed event handled by HandleCloseClick
 * into a raise of the parameterless Close event for its listeners.
 */
using System.Windows;
using System.Windows.Controls;

namespace TelnoRen.Present.Licensing {
    public partial class LicenseUserControl : UserControl {
        
        #region Close Action

        public event System.Action Close;

        private void HandleCloseClick(object sender, RoutedEventArgs e) {
            // Skips raising when nothing has subscribed, because invoking a null delegate throws.
            if (Close != null)
                Close();
        }

        #endregion Close Action

        public LicenseUserControl() {
            // Required to initialize variables
            InitializeComponent();

        }
    }
}
