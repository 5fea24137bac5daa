/*
 * Code-behind for a XAML control; the constructor loads the markup through InitializeComponent and
 * adds no other behaviour.
 */
using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls.Menu
{
    /// <summary>
    /// Interaction logic for MenuShaderFallback.xaml
    /// </summary>
    public sealed partial class MenuShaderFallback
    {
        public MenuShaderFallback()
        {
            this.InitializeComponent();
        }
    }
}
