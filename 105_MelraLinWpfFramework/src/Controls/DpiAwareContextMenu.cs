/*
 * A context menu that scales itself by its DpiAwareWindow's effective DPI factors when it loads.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MelraLin.WpfFramework.Controls
{
    public sealed class DpiAwareContextMenu : ContextMenu
    {
        public DpiAwareContextMenu()
        {
            Loaded += DpiAwareContextMenu_Loaded;
        }

        private void DpiAwareContextMenu_Loaded( object sender, RoutedEventArgs e )
        {
            var window = Window.GetWindow( this ) as DpiAwareWindow;
            if (window is null)
                return;

            // Assigning replaces any earlier transform, so repeated Loaded events do not compound
            // the scale.
            LayoutTransform = new ScaleTransform( window.EffectiveDPI.PixelsPerInchXFactor, window.EffectiveDPI.PixelsPerInchYFactor );
        }
    }
}
