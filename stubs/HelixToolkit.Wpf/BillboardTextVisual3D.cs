// Stand-in for HelixToolkit.Wpf: a billboard showing a text (with optional background and padding), its size the
// size of the drawn text.
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf;

public class BillboardTextVisual3D : BillboardVisual3D
{
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
        nameof(Text), typeof(string), typeof(BillboardTextVisual3D), new UIPropertyMetadata(null, TextChanged));

    public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register(
        nameof(Foreground), typeof(Brush), typeof(BillboardTextVisual3D), new UIPropertyMetadata(Brushes.Black, TextChanged));

    public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register(
        nameof(Background), typeof(Brush), typeof(BillboardTextVisual3D), new UIPropertyMetadata(null, TextChanged));

    public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register(
        nameof(FontSize), typeof(double), typeof(BillboardTextVisual3D), new UIPropertyMetadata(12.0, TextChanged));

    public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register(
        nameof(FontFamily), typeof(FontFamily), typeof(BillboardTextVisual3D), new UIPropertyMetadata(new FontFamily("Arial"), TextChanged));

    public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register(
        nameof(FontWeight), typeof(FontWeight), typeof(BillboardTextVisual3D), new UIPropertyMetadata(FontWeights.Normal, TextChanged));

    public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register(
        nameof(Padding), typeof(Thickness), typeof(BillboardTextVisual3D), new UIPropertyMetadata(new Thickness(0), TextChanged));

    public static readonly DependencyProperty MaterialTypeProperty = DependencyProperty.Register(
        nameof(MaterialType), typeof(MaterialType), typeof(BillboardTextVisual3D), new UIPropertyMetadata(MaterialType.Diffuse, TextChanged));

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public Brush Foreground
    {
        get => (Brush)GetValue(ForegroundProperty);
        set => SetValue(ForegroundProperty, value);
    }

    /// <summary>Fills the text's rectangle (padding included); null for none.</summary>
    public Brush Background
    {
        get => (Brush)GetValue(BackgroundProperty);
        set => SetValue(BackgroundProperty, value);
    }

    public double FontSize
    {
        get => (double)GetValue(FontSizeProperty);
        set => SetValue(FontSizeProperty, value);
    }

    public FontFamily FontFamily
    {
        get => (FontFamily)GetValue(FontFamilyProperty);
        set => SetValue(FontFamilyProperty, value);
    }

    public FontWeight FontWeight
    {
        get => (FontWeight)GetValue(FontWeightProperty);
        set => SetValue(FontWeightProperty, value);
    }

    public Thickness Padding
    {
        get => (Thickness)GetValue(PaddingProperty);
        set => SetValue(PaddingProperty, value);
    }

    /// <summary>Whether the text is lit by the scene (Diffuse) or shows its own colours (Emissive).</summary>
    public MaterialType MaterialType
    {
        get => (MaterialType)GetValue(MaterialTypeProperty);
        set => SetValue(MaterialTypeProperty, value);
    }

    private static void TextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((BillboardTextVisual3D)d).UpdateText();
    }

    private void UpdateText()
    {
        if (string.IsNullOrEmpty(Text))
        {
            Material = null;
            return;
        }
        var typeface = new Typeface(FontFamily, FontStyles.Normal, FontWeight, FontStretches.Normal);
        var visual = new DrawingVisual();
        var formatted = new FormattedText(Text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, FontSize,
            Foreground, VisualTreeHelper.GetDpi(visual).PixelsPerDip);
        var padding = Padding;
        double width = formatted.Width + padding.Left + padding.Right;
        double height = formatted.Height + padding.Top + padding.Bottom;
        using (var context = visual.RenderOpen())
        {
            if (Background != null)
            {
                context.DrawRectangle(Background, null, new Rect(0, 0, width, height));
            }
            context.DrawText(formatted, new Point(padding.Left, padding.Top));
        }
        var brush = new VisualBrush(visual) { Stretch = Stretch.Fill };
        brush.Freeze();
        Material material = MaterialType == MaterialType.Emissive
            ? new MaterialGroup { Children = { new DiffuseMaterial(Brushes.Black), new EmissiveMaterial(brush) } }
            : new DiffuseMaterial(brush);
        material.Freeze();
        Material = material;
        Width = width;
        Height = height;
    }
}
