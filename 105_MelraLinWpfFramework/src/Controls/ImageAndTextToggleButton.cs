/*
 * A ToggleButton with an image source and a description text held in dependency properties for its
 * template to bind to. It mirrors the button variant but has no icon brush.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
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
    public sealed class ImageAndTextToggleButton : ToggleButton
    {
        public static readonly DependencyProperty ImageSourceProperty =
            For<ImageAndTextToggleButton>.Register(v => v.ImageSource, (ImageSource) null, ImageSourceChanged);

        /// <summary>
        /// Description defaults to an empty string, so an unset value reads as empty rather than
        /// null.
        /// </summary>
        public static readonly DependencyProperty DescriptionProperty =
            For<ImageAndTextToggleButton>.Register(v => v.Description, string.Empty);

        private static void ImageSourceChanged(
            ImageAndTextToggleButton               d,
            DependencyPropertyChangedEventArgs<ImageSource> e
        )
        {
        }

        public ImageAndTextToggleButton()
        {
            // Setting the key locally makes each instance use the implicit ToggleButton style.
            // This type has no metadata override to compete with it.
            DefaultStyleKey = typeof(ToggleButton);
        }

        public ImageSource ImageSource
        {
            get => GetValue(ImageSourceProperty) as ImageSource;
            set => SetValue(ImageSourceProperty, value);
        }

        public string Description
        {
            get => GetValue(DescriptionProperty) as string;
            set => SetValue(DescriptionProperty, value);
        }
    }
}
