/*
 * Code-behind that only loads this user control's XAML-defined content through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace TelnoRen.Present.Licensing {
    public partial class LicenseInfoControl : UserControl {
        public LicenseInfoControl() {
            // Required to initialize variables
            InitializeComponent();

        }
    }
}
