using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using MelraLin.Video.Core;
using MelraLin.Video.Windows;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.GUI.WPF.InteropBitmap;

internal sealed partial class RenderSourceFilteringInteropBitmap
{
    /// <summary>
    /// The thread that creates this factory (the presenter's UI thread) owns the bitmaps built over the section.
    /// </summary>
    private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

    /// <summary>
    /// Builds, on the dispatcher, the WPF bitmap over the frame's shared memory section, with the section's size,
    /// pixel format and first-plane line size. The passed frame reference is owned here and released before returning.
    /// </summary>
    private RenderSourceInteropBitmap? CreateRenderSourceOnDispatcher(Ref<VideoFrameMemorySection> frame)
    {
        using (frame)
        {
            var image = frame.Value.Image.Value;
            var mediaType = image.MediaType;
            var width = mediaType.Size.Width;
            var height = mediaType.Size.Height;
            var pixelFormat = GetMediaPixelFormat(mediaType.ImageFormat.PixelFormat);
            var stride = image.GetLineSize(0);
            var section = image.MemorySection.FileHandle.DangerousGetHandle();

            var bitmap = _dispatcher.Invoke(() => (System.Windows.Interop.InteropBitmap)Imaging.CreateBitmapSourceFromMemorySection(
                section, width, height, pixelFormat, stride, 0));

            return new RenderSourceInteropBitmap(bitmap, new Size(width, height));
        }
    }

    /// <summary>
    /// The internal 16-bit-per-channel format has no entry in the general map.
    /// </summary>
    private static PixelFormat GetMediaPixelFormat(ImagePixelFormatEnum pixelFormat) =>
        pixelFormat == ImagePixelFormatEnum.RGB48 ? PixelFormats.Rgb48 : pixelFormat.GetMediaPixelFormat();
}
