/*
 * A user control, laid out in its XAML part, that shows an image source with stretch settings and
 * holds fallback content. The source defaults to a shared one-pixel transparent bitmap rather than
 * null, and the stretch properties reuse Viewbox's registrations.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MelraLin.WpfFramework.Helpers;
using Application = System.Windows.Application;
using UserControl = System.Windows.Controls.UserControl;

namespace MelraLin.WpfFramework.Controls
{
    public sealed partial class ImageWithFallback : UserControl
    {
        /// <summary>
        /// Built once at type initialization. It must be declared before SourceProperty, because
        /// static initializers run in textual order and the default below reads it.
        /// </summary>
        public static BitmapSource BlankBitmapSource = CreateTransparentDummyBitmapSource();
        
        public static readonly DependencyProperty FallbackContentProperty = For<ImageWithFallback>.Register(c => c.FallbackContent,                 (object) null);
        public static readonly DependencyProperty SourceProperty          = For<ImageWithFallback>.Register(c => c.Source,                          (ImageSource) BlankBitmapSource);
        /// <summary>
        /// AddOwner shares Viewbox's property identity and metadata instead of registering new
        /// properties.
        /// </summary>
        public static readonly DependencyProperty StretchDirectionProperty          = Viewbox.StretchDirectionProperty.AddOwner(typeof(ImageWithFallback));
        public static readonly DependencyProperty StretchProperty          = Viewbox.StretchProperty.AddOwner(typeof(ImageWithFallback));

        public ImageWithFallback()
        {
            InitializeComponent();
        }

        public object FallbackContent
        {
            get => GetValue(FallbackContentProperty);
            set => SetValue(FallbackContentProperty, value);
        }

        public ImageSource Source
        {
            get => (ImageSource) GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public Stretch Stretch
        {
            get => (Stretch) GetValue(Image.StretchProperty);
            set => SetValue(Image.StretchProperty, value);
        }

        public StretchDirection StretchDirection
        {
            get => (StretchDirection) GetValue(Image.StretchDirectionProperty);
            set => SetValue(Image.StretchDirectionProperty, value);
        }

        private static BitmapSource CreateTransparentDummyBitmapSource()
        {
            var format = PixelFormats.Bgra32;
            var width = 1;
            var height = 1;
            // Bytes per row, rounded up to whole bytes: with Bgra32 at 32 bits and width 1, (32 +
            // 7) / 8 = 4.
            var stride = ((width * format.BitsPerPixel) + 7) / 8;

            // The zeroed 4-byte buffer sets blue, green, red and alpha all to zero, so the single
            // pixel is fully transparent.
            var pixels = new byte[stride * height];
            var bitmapSource = BitmapSource.Create(width, height, 96.0, 96.0, format, null, pixels, stride);
            return bitmapSource;
        }
    }
}
