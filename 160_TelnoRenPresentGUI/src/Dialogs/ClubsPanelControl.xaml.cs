/*
 * Code-behind for a user control that only loads its XAML-defined content.
 */
namespace TelnoRen.Present.GUI.Dialogs {
    using System.Windows;
    using System.Windows.Controls;

    public partial class ClubsPanelControl : UserControl {
        public ClubsPanelControl() {
            InitializeComponent();
        }
    }
}
