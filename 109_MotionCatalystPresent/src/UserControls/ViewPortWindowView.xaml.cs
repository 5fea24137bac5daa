/*
 * WPF user control code-behind whose constructor only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls
{
    public sealed partial class ViewPortWindowView : UserControl
    {
        public ViewPortWindowView()
        {
            InitializeComponent();
        }
    }
}
