/*
 * Draws a string into a rounded, padded rectangle, turns that drawing into a VisualBrush-backed
 * material, and shows it on a Helix billboard sized to the drawing. Built materials are cached by
 * text hash. Changing Text only re-runs UpdateVisual, so earlier text can be served from the
 * cache. Changing any style property clears the cache and forces a rebuild, because each cached
 * material bakes in font, colours, padding and corner radius.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals;
// The Material.Icons package puts a root namespace Material that would hide WPF's type.
using Material = System.Windows.Media.Media3D.Material;

/// <summary>
/// A billboard visual that renders a textual value inside a rounded rectangular border.
/// </summary>
public class CustomBillBoardTextVisual3D : HelixToolkit.Wpf.BillboardVisual3D
{
    /// <summary>
    /// Every style property shares PropertiesChanged, so changing any of them discards all cached
    /// materials.
    /// </summary>
    public static readonly DependencyProperty BackgroundProperty =
        DependencyProperty.Register(nameof(Background),
            typeof(Brush),
            typeof(CustomBillBoardTextVisual3D),
            new UIPropertyMetadata(Brushes.Transparent, PropertiesChanged));


    public static readonly DependencyProperty ForegroundProperty =
        DependencyProperty.Register(nameof(Foreground),
            typeof(Brush),
            typeof(CustomBillBoardTextVisual3D),
            new UIPropertyMetadata(Brushes.White, PropertiesChanged));

    public static readonly DependencyProperty BackgroundCornerRadiusProperty =
        DependencyProperty.Register(nameof(BackgroundCornerRadius),
            typeof(double),
            typeof(CustomBillBoardTextVisual3D),
            new UIPropertyMetadata((double)0, PropertiesChanged));

    public static readonly DependencyProperty FontFamilyProperty =
        DependencyProperty.Register(nameof(FontFamily),
            typeof(FontFamily),
            typeof(CustomBillBoardTextVisual3D),
            new UIPropertyMetadata(new FontFamily("Arial"), PropertiesChanged));


    public static readonly DependencyProperty FontSizeProperty =
        DependencyProperty.Register(nameof(FontSize),
            typeof(double),
            typeof(CustomBillBoardTextVisual3D),
            new UIPropertyMetadata((double)12, PropertiesChanged));


    public static readonly DependencyProperty PaddingProperty =
        DependencyProperty.Register(nameof(Padding),
            typeof(double),
            typeof(CustomBillBoardTextVisual3D),
            new UIPropertyMetadata((double)10, PropertiesChanged));


    /// <summary>
    /// Text uses a lighter callback that keeps the cache, since the cache key is derived from the
    /// text alone.
    /// </summary>
    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register(nameof(Text),
            typeof(string),
            typeof(CustomBillBoardTextVisual3D),
            new UIPropertyMetadata(string.Empty, TextPropertyChanged));

    /// <summary>
    /// Holds built materials together with their pixel sizes, keyed by the text's hash code.
    /// </summary>
    private readonly BillboardVisualCache _materialCache = new();
    /// <summary>
    /// Read once in the constructor from a throwaway DrawingVisual and passed to FormattedText as
    /// PixelsPerDip.
    /// </summary>
    private DpiScale _dpiScale;
    /// <summary>
    /// Set by ResetCacheAndUpdateVisual so that UpdateVisual rebuilds even when the text has not
    /// changed.
    /// </summary>
    private bool _forceUpdate;
    /// <summary>
    /// Because Text also defaults to empty, the constructor's UpdateVisual call returns early and
    /// builds nothing. The first material appears once Text or a style property changes.
    /// </summary>
    private string _lastText = string.Empty;

    /// <summary>Initializes an instance of the <see cref="CustomBillBoardTextVisual3D"/> class.</summary>
    public CustomBillBoardTextVisual3D()
    {
        var visual = new DrawingVisual();
        _dpiScale = VisualTreeHelper.GetDpi(visual);

        UpdateVisual();
    }

    /// <summary>
    /// The background of the border
    /// </summary>
    /// <value>The background.</value>
    public Brush Background
    {
        get => (Brush)GetValue(BackgroundProperty);
        set => SetValue(BackgroundProperty, value);
    }

    /// <summary>
    /// The foreground used to render the text
    /// </summary>
    /// <value>The foreground</value>
    public Brush Foreground
    {
        get => (Brush)GetValue(ForegroundProperty);
        set => SetValue(ForegroundProperty, value);
    }

    /// <summary>
    /// Radius of the background
    /// </summary>
    public double BackgroundCornerRadius
    {
        get => (double)GetValue(BackgroundCornerRadiusProperty);
        set => SetValue(BackgroundCornerRadiusProperty, value);
    }

    /// <summary>
    /// The font used to render the text
    /// </summary>
    /// <value>The font family.</value>
    public FontFamily FontFamily
    {
        get => (FontFamily)GetValue(FontFamilyProperty);
        set => SetValue(FontFamilyProperty, value);
    }

    /// <summary>
    /// Size of the font
    /// </summary>
    /// <value>The font.</value>
    public double FontSize
    {
        get => (double)GetValue(FontSizeProperty);
        set => SetValue(FontSizeProperty, value);
    }

    /// <summary>
    /// The additional padding applied around the text
    /// </summary>
    /// <value>The padding.</value>
    public double Padding
    {
        get => (double)GetValue(PaddingProperty);
        set => SetValue(PaddingProperty, value);
    }

    /// <summary>
    /// The text rendered in the center of the border
    /// </summary>
    /// <value>The text.</value>
    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    /// <summary>
    /// Resets the cache and updates the visual.
    /// </summary>
    protected void ResetCacheAndUpdateVisual()
    {
        // The cache is cleared before forcing, so the rebuild below cannot pick up an entry drawn
        // with the old style.
        _materialCache.Clear();
        _forceUpdate = true;
        UpdateVisual();
    }

    public void UpdateFontSize(double newFontSize)
    {
        // Changes of 0.1 or less are ignored. From 12, a request of 12.05 does nothing, while 12.2
        // is applied.
        if (Math.Abs(FontSize - newFontSize) > 0.1)
        {
            FontSize = newFontSize;
            ResetCacheAndUpdateVisual();
        }
    }

    /// <summary>
    /// Updates the visual.
    /// </summary>
    protected void UpdateVisual()
    {
        var text = Text ?? string.Empty;
        // Returns early when nothing visible has changed, which keeps repeated identical Text
        // assignments cheap.
        if (_lastText == text && !_forceUpdate)
            return;
        _forceUpdate = false;
        _lastText = text;

        var textHash = text.GetHashCode();

        // The lambda holds the rendering work and produces an entry for this hash from the current
        // style values.
        var cacheEntry = _materialCache.GetOrAddMaterial(
            textHash,
            _ =>
            {
                var visual = new DrawingVisual();
                using (var context = visual.RenderOpen())
                {
                    var formattedText = new FormattedText(text, 
                        System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                        new Typeface(FontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                        FontSize, Foreground, _dpiScale.PixelsPerDip);
                    // Padding is the total extra size, split evenly between both sides. A 40×14
                    // text with Padding 10 gives a 50×24 rectangle, and the text is drawn at
                    // (5,5).
                    var rectangle = new RectangleGeometry(new Rect(0, 0, formattedText.Width + Padding, 
                            formattedText.Height + Padding), BackgroundCornerRadius, BackgroundCornerRadius);

                    // A null pen draws the background without an outline.
                    context.DrawGeometry(Background, null, rectangle);
                    context.DrawText(formattedText, new Point(Padding / 2, Padding / 2));
                }

                var brush = new VisualBrush(visual);
                // Freezing makes the brush and material read-only. The stored entry then stays
                // fixed even if other properties change later.
                if (brush.CanFreeze)
                    brush.Freeze();
                var material = new DiffuseMaterial(brush);
                if (material.CanFreeze)
                    material.Freeze();

                // ContentBounds covers the drawn rectangle, so its width and height become the
                // billboard's Width and Height.
                return new BillboardVisualCache.MaterialCacheEntry(material, 
                    visual.ContentBounds.Width, visual.ContentBounds.Height);
            });

        // The alias at the top makes this cast refer to the WPF Media3D Material type.
        Material = (Material)cacheEntry.Material;
        Width = cacheEntry.Width;
        Height = cacheEntry.Height;
    }

    private static void PropertiesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((CustomBillBoardTextVisual3D)d).ResetCacheAndUpdateVisual();
    }

    private static void TextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((CustomBillBoardTextVisual3D)d).UpdateVisual();
    }
}
