/*
 * A Button that carries an image source, a description text and an icon brush as dependency
 * properties for its template to display. The properties are registered through the For helper and
 * exposed as plain CLR wrappers. The visual states listed are those the template is expected to
 * define.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MelraLin.WpfFramework.Helpers;

namespace MelraLin.WpfFramework.Controls
{
    [TemplateVisualState(GroupName = "CommonStates", Name = "Disabled")]
    [TemplateVisualState(GroupName = "CommonStates", Name = "Normal")]
    [TemplateVisualState(GroupName = "CommonStates", Name = "MouseOver")]
    [TemplateVisualState(GroupName = "CommonStates", Name = "Pressed")]
    [TemplateVisualState(GroupName = "FocusStates",  Name = "Unfocused")]
    [TemplateVisualState(GroupName = "FocusStates",  Name = "Focused")]
    public sealed class ImageAndTextControl : Button
    {
        public static readonly DependencyProperty ImageSourceProperty =
            For<ImageAndTextControl>.Register(v => v.ImageSource, (ImageSource) null, ImageSourceChanged);

        public static readonly DependencyProperty DescriptionProperty =
            For<ImageAndTextControl>.Register(v => v.Description, string.Empty);

        public static readonly DependencyProperty IconProperty =
            For<ImageAndTextControl>.Register(v => v.Icon, (Brush) null);

        static ImageAndTextControl()
        {
            // Registers this type as the default style key in metadata, and the constructor then
            // overrides it for each instance.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageAndTextControl),
                                                     new FrameworkPropertyMetadata(typeof(ImageAndTextControl)));
        }

        private static void ImageSourceChanged(
            ImageAndTextControl                      d,
            DependencyPropertyChangedEventArgs<ImageSource> e
        )
        {
        }

        public ImageAndTextControl()
        {
            // A local DefaultStyleKey wins over the metadata default above, so each instance picks
            // up the implicit style keyed by Button rather than one keyed by this type.
            DefaultStyleKey = typeof(Button);
        }

        public ImageSource ImageSource
        {
            // The as cast returns null for any value that is not an ImageSource instead of
            // throwing.
            get => GetValue(ImageSourceProperty) as ImageSource;
            set => SetValue(ImageSourceProperty, value);
        }

        [Description("The icon displayed in the button ")]
        [Category("Brush")]
        public Brush Icon
        {
            get => GetValue(IconProperty) as Brush;
            set => SetValue(IconProperty, value);
        }

        public string Description
        {
            get => GetValue(DescriptionProperty) as string;
            set => SetValue(DescriptionProperty, value);
        }
    }
}
