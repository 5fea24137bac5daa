/*
 * Code-behind for a WPF window whose layout comes entirely from its XAML markup.
 */
namespace TelnoRen.Present.GUI {

    /// <summary>
    /// SwingSelectorDialog
    /// </summary>
    public partial class SwingSelectorDialog : System.Windows.Window {

        public SwingSelectorDialog() {
            // Builds the XAML-defined content; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
