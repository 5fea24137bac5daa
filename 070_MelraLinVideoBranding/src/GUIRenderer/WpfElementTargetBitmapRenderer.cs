/*
 * Takes snapshots of a WPF element. It lays the element out at a given size, renders it into a
 * frozen RenderTargetBitmap, and can re-encode that bitmap as BMP into a BitmapImage or a GDI+
 * Bitmap.
 */
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using Bitmap = System.Drawing.Bitmap;

namespace MelraLin.Video.Branding.GUIRenderer;

public static class WpfElementTargetBitmapRenderer
{
    public static Bitmap RenderBitmap(FrameworkElement element, System.Windows.Size renderSize, double renderScale = 1.0) => BitmapImage2Bitmap(RenderBitmapImage(element, renderSize, renderScale));

    public static System.Windows.Media.Imaging.BitmapImage RenderBitmapImage(FrameworkElement element, System.Windows.Size renderSize, double renderScale = 1.0)
    {
        using var bitmap = RenderTargetBitmap(element, renderSize, renderScale);

        var bitmapImage = new BitmapImage();
        var bmpEncoder = new BmpBitmapEncoder();
        bmpEncoder.Frames.Add(BitmapFrame.Create(bitmap.RenderBitmap));
        using (var ms = new MemoryStream())
        {
            bmpEncoder.Save(ms);
            ms.Seek(0, SeekOrigin.Begin);

            bitmapImage.BeginInit();
            // OnLoad reads all the data during EndInit, so the image stays valid after the stream
            // is disposed.
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.StreamSource = ms;
            bitmapImage.EndInit();
        }

        bitmapImage.Freeze();
        return bitmapImage;
    }

    public static RenderTargetBitmapWrapper RenderTargetBitmap(FrameworkElement element, System.Windows.Size renderSize, double renderScale = 1.0)
    {
        // Measure and Arrange at the logical size give the element its layout before it is drawn.
        element.Measure(renderSize);

        element.Arrange(new Rect(renderSize));
        element.UpdateLayout();

        // Pixel size and DPI both scale. At scale 0.5, a 1920x1080 layout renders to 960x540
        // pixels at 48 DPI, so the whole layout stays in frame.
        var bitmap = new RenderTargetBitmap(
            (int)(renderScale * renderSize.Width),
            (int)(renderScale * renderSize.Height),
            renderScale * 96,
            renderScale * 96,
            System.Windows.Media.PixelFormats.Pbgra32);
        bitmap.Render(element);
        bitmap.Freeze();
        return new RenderTargetBitmapWrapper(bitmap);
    }

    private static Bitmap BitmapImage2Bitmap(BitmapImage bitmapImage)
    {
        using (var outStream = new MemoryStream())
        {
            var enc = new BmpBitmapEncoder();
            enc.Frames.Add(BitmapFrame.Create(bitmapImage));
            enc.Save(outStream);
            // Copied into a second Bitmap so the result does not depend on the stream, which is
            // disposed on return.
            return new Bitmap(new Bitmap(outStream));
        }
    }
}
