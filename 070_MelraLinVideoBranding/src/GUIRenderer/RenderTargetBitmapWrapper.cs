/*
 * Wraps a RenderTargetBitmap so that a using block can release it. Dispose uses reflection to read
 * a non-public instance field by name, disposes that field's value if it is IDisposable, and then
 * clears the property.
 */
using System.Windows.Media.Imaging;

namespace MelraLin.Video.Branding.GUIRenderer;

public sealed class RenderTargetBitmapWrapper : IDisposable
{
    private bool _isDisposed;

    public RenderTargetBitmapWrapper(RenderTargetBitmap renderBitmap) => RenderBitmap = renderBitmap;

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            var baseBitmapSource = RenderBitmap.GetType().GetField("_renderTargetBitmap", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

            if (baseBitmapSource?.GetValue(RenderBitmap) is IDisposable bmp)
            {
                bmp.Dispose();
            }
            else
            {
                System.Diagnostics.Debugger.Break();
            }
            RenderBitmap = null;
        }
        finally
        {
            // This is set in the finally block so that a second Dispose returns at once, even if
            // the first one threw.
            _isDisposed = true;
        }
    }

    public RenderTargetBitmap RenderBitmap { get; private set; }
}
