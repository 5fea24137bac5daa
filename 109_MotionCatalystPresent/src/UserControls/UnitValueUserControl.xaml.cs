/*
 * Code-behind for a user control that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls {
    public sealed partial class UnitValueUserControl: UserControl {
        public UnitValueUserControl() => InitializeComponent();
    }
}
