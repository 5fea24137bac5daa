/*
 * Scales its content by the host window's effective DPI factors when it loads, using a
 * LayoutTransform.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MelraLin.WpfFramework.Controls
{
    public sealed class DpiAwareContentControl : ContentControl
    {
        public DpiAwareContentControl()
        {
            Loaded += DpiAwareContentControl_Loaded;
        }

        private void DpiAwareContentControl_Loaded( object sender, RoutedEventArgs e )
        {

            // The result is null outside any window and also for windows that are not
            // DpiAwareWindow, and then no scaling is applied.
            var window = Window.GetWindow( this ) as DpiAwareWindow;
            if (window is null)
                return;

            LayoutTransform = new ScaleTransform( window.EffectiveDPI.PixelsPerInchXFactor, window.EffectiveDPI.PixelsPerInchYFactor );
        }

    }
}
