/*
 * Camera-facing billboards that show a subclass-supplied integer plus suffix as a rendered
 * texture. Every style dependency property routes its change to OnStylePropertyChanged, which
 * empties MaterialCache, sets ForceUpdate and calls UpdateVisual. UpdateVisual skips work when the
 * rounded value matches LastValue and no force is pending; otherwise it takes a material from the
 * cache, built by CreateMaterialForValue from a DrawingVisual wrapped in a frozen VisualBrush, and
 * copies its size to Width and Height. LastValue, ForceUpdate and the cache are shared with
 * subclasses, which may replace UpdateVisual.
 */
namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals;

public abstract class NumericBillboardVisual3D : HelixToolkit.Wpf.BillboardVisual3D {
    // BillboardVisual3D uses [Pure] getters so implementing a virtual property override often does not work.
    // Prefer using simple fields, rather than complex overrides of these "inherited" properties.
    public static readonly System.Windows.DependencyProperty BackgroundProperty = MelraLin.WpfFramework.Helpers.For<NumericBillboardVisual3D>.Register(x => x.Background,
        System.Windows.Media.Brushes.Transparent, (s, _) => s.OnStylePropertyChanged());

    public System.Windows.Media.Brush Background {
        get => (System.Windows.Media.Brush) GetValue(BackgroundProperty);
        set => SetValue(BackgroundProperty, value);
    }

    public static readonly System.Windows.DependencyProperty ForegroundProperty = MelraLin.WpfFramework.Helpers.For<NumericBillboardVisual3D>.Register(x => x.Foreground,
        System.Windows.Media.Brushes.White, (s, _) => s.OnStylePropertyChanged());

    public System.Windows.Media.Brush Foreground {
        get => (System.Windows.Media.Brush) GetValue(ForegroundProperty);
        set => SetValue(ForegroundProperty, value);
    }

    public static readonly System.Windows.DependencyProperty BackgroundCornerRadiusProperty = MelraLin.WpfFramework.Helpers.For<NumericBillboardVisual3D>.Register(x => x.BackgroundCornerRadius,
        0.0, (s, _) => s.OnStylePropertyChanged());

    public double BackgroundCornerRadius {
        get => (double) GetValue(BackgroundCornerRadiusProperty);
        set => SetValue(BackgroundCornerRadiusProperty, value);
    }

    public static readonly System.Windows.DependencyProperty FontFamilyProperty = MelraLin.WpfFramework.Helpers.For<NumericBillboardVisual3D>.Register(x => x.FontFamily,
        new System.Windows.Media.FontFamily("Arial"), (s, _) => s.OnStylePropertyChanged());

    public System.Windows.Media.FontFamily FontFamily {
        get => (System.Windows.Media.FontFamily) GetValue(FontFamilyProperty);
        set => SetValue(FontFamilyProperty, value);
    }

    public static readonly System.Windows.DependencyProperty FontSizeProperty = MelraLin.WpfFramework.Helpers.For<NumericBillboardVisual3D>.Register(x => x.FontSize,
        12.0, (s, _) => s.OnStylePropertyChanged());

    public double FontSize {
        get => (double) GetValue(FontSizeProperty);
        set => SetValue(FontSizeProperty, value);
    }

    public static readonly System.Windows.DependencyProperty PaddingProperty = MelraLin.WpfFramework.Helpers.For<NumericBillboardVisual3D>.Register(x => x.Padding,
        10.0, (s, _) => s.OnStylePropertyChanged());

    public double Padding {
        get => (double) GetValue(PaddingProperty);
        set => SetValue(PaddingProperty, value);
    }

    private static readonly System.Windows.Media.Typeface BoldTypeface = new System.Windows.Media.Typeface(
        new System.Windows.Media.FontFamily("Arial"),
        System.Windows.FontStyles.Normal,
        System.Windows.FontWeights.Bold,
        System.Windows.FontStretches.Normal);

    /// <summary>
    /// A subclass may supply its own cache through the protected constructor; the default
    /// constructor creates a fresh one.
    /// </summary>
    protected readonly BillboardVisualCache MaterialCache;
    /// <summary>
    /// DPI is read once per instance and passed as PixelsPerDip when text is measured.
    /// </summary>
    private readonly System.Windows.DpiScale _dpiScale = System.Windows.Media.VisualTreeHelper.GetDpi(new System.Windows.Media.DrawingVisual());
    /// <summary>
    /// This starts at 0, so the first call with any size above 0.1 is applied.
    /// </summary>
    private double _lastFontSize;
    /// <summary>
    /// This starts at 0, so a first render of value 0 returns early unless ForceUpdate is set.
    /// </summary>
    protected double LastValue;
    protected bool ForceUpdate;

    protected NumericBillboardVisual3D() : this(new BillboardVisualCache()) { }

    protected NumericBillboardVisual3D(BillboardVisualCache materialCache) {
        MaterialCache = materialCache;
    }

    public void UpdateFontSize(double newFontSize) {
        // Changes of 0.1 or less are ignored: from 12.0, a request for 12.05 does nothing, while
        // 12.2 is applied.
        if (System.Math.Abs(_lastFontSize - newFontSize) > 0.1) { // Avoid excessive invalidations
            _lastFontSize = newFontSize;
            FontSize = newFontSize;
            OnStylePropertyChanged();
        }
    }

    /// <summary> Helper used on legacy callers to update FontSize based on image size instead of visual scale. </summary>
    public void UpdateFontSize(MelraLin.Utils.Types.Size imageSize, double scale = 0.75) {
        double minDimension = System.Math.Min(imageSize.Width, imageSize.Height);

        double baseFontSize = minDimension / 60.0; // original numbers seemed to be designed with measurements
        // The result is clamped to 8..16; a 1920x1080 image gives 1080 / 60 = 18, times 0.75 =
        // 13.5.
        double adjustedFontSize = System.Math.Max(8, System.Math.Min(16, baseFontSize * scale));
        UpdateFontSize(adjustedFontSize);
    }

    public void UpdateFontSize(float visualScale, double scale = 0.75) {
        double baseFontSize = (visualScale / 0.75f) * 10.0;
        // The result is clamped to 6..16; a visual scale of 0.75 gives 10 × 0.75 = 7.5, while a
        // scale of 3 gives 30, which caps at 16.
        double adjustedFontSize = System.Math.Max(6, System.Math.Min(16, baseFontSize * scale));
        UpdateFontSize(adjustedFontSize);
    }

    protected virtual void OnStylePropertyChanged() {
        // Clear cache since style properties affect cached visuals
        MaterialCache.Clear();
        // Setting the flag after clearing makes the next UpdateVisual rebuild even when the value
        // is unchanged.
        ForceUpdate = true;
        UpdateVisual();
    }

    protected abstract int NumericValue { get; }

    protected abstract string ValueSuffix { get; }

    protected BillboardVisualCache.MaterialCacheEntry CreateMaterialForValue(double numericValue, string suffix) {
        return CreateMaterialForValue(numericValue, suffix, null);
    }

    protected BillboardVisualCache.MaterialCacheEntry CreateMaterialForValue(double numericValue, string suffix, System.Windows.Media.Color? dotColor) {
        // The value is formatted with the current culture, so 42 with suffix "%" gives "42%".
        string displayText = $"{numericValue}{suffix}";

        var drawingVisual = new System.Windows.Media.DrawingVisual();

        using (var dc = drawingVisual.RenderOpen()) {
            // Read style properties
            var foreground = Foreground;
            var background = Background;
            var fontSize = FontSize;
            var padding = Padding;
            var cornerRadius = BackgroundCornerRadius;

            // Create formatted text for measuring
            var formattedText = new System.Windows.Media.FormattedText(
                displayText,
                System.Globalization.CultureInfo.CurrentCulture,
                System.Windows.FlowDirection.LeftToRight,
                BoldTypeface,
                fontSize,
                foreground,
                _dpiScale.PixelsPerDip);

            // Calculate dot diameter and vertical space for dot + gaps when dotColor is provided.
            // Both padding and dot size are fractions of fontSize, keeping all spacing scale-relative.
            double dotDiameter = dotColor != null ? fontSize * 0.2 : 0.0; // 20% of font size
            // For font size 12 and padding 10 with a dot, these give 2.4, 2.4, 7.2 and a top
            // padding of 5; without a dot they are all 0 with a padding of 10.
            double dotSpacing = dotColor != null ? fontSize * 0.2 : 0.0; // equal to dot size
            double dotOuterVertical = dotColor != null ? (dotDiameter * 2) + dotSpacing : 0.0;
            // no padding on top for the dot background, use half padding if a dot is present.
            double topPadSize = dotColor != null ? (padding * 0.5) : padding;

            // Background dimensions,
            double backgroundWidth = System.Math.Max(formattedText.Width, dotDiameter * 2) + topPadSize * 2;
            // Continuing the example, the width is max(text width, 4.8) + 10 and the height is
            // text height + 7.2 + 10; without a dot, 20 is added to each text dimension.
            double backgroundHeight = formattedText.Height + dotOuterVertical + topPadSize * 2;
            var backgroundRect = new System.Windows.Rect(0, 0, backgroundWidth, backgroundHeight);

            // Draw background with rounded corners
            if (cornerRadius > 0) {
                // A null pen means no outline is drawn.
                dc.DrawRoundedRectangle(background, null, backgroundRect, cornerRadius, cornerRadius);
            } else {
                dc.DrawRectangle(background, null, backgroundRect);
            }

            // Center horizontally, top-pad vertically
            double y = topPadSize;

            // Draw dot indicator above the text if a color was given
            if (dotColor != null) {
                double centerX = backgroundWidth / 2;
                double dotCenterY = y + (dotDiameter * 1.2);
                var dotBrush = new System.Windows.Media.SolidColorBrush(dotColor.Value);
                if (dotBrush.CanFreeze) {
                    dotBrush.Freeze();
                }
                // DrawEllipse takes radii, so the dot is 2 × dotDiameter wide, which is why the
                // sizing above doubles it; with font size 12 it is centered at y 7.88, and the
                // text then starts at 12.2.
                dc.DrawEllipse(dotBrush, null, new System.Windows.Point(centerX, dotCenterY), dotDiameter, dotDiameter);
                y += dotOuterVertical;
            }

            var textX = (backgroundWidth - formattedText.Width) / 2;
            var textY = y;

            dc.DrawText(formattedText, new System.Windows.Point(textX, textY));
        }

        // Create VisualBrush from the rendered visual
        var visualBrush = new System.Windows.Media.VisualBrush(drawingVisual);
        if (visualBrush.CanFreeze) {
            // Freezing makes the brush read-only, so a cached material can be reused across
            // renders without change tracking.
            visualBrush.Freeze();
        }

        var diffuseMaterial = new System.Windows.Media.Media3D.DiffuseMaterial(visualBrush);
        if (diffuseMaterial.CanFreeze) {
            diffuseMaterial.Freeze();
        }

        // The size is taken from the drawn content, which the background rectangle spans from the
        // origin.
        double width = drawingVisual.ContentBounds.Width;
        double height = drawingVisual.ContentBounds.Height;
        return new BillboardVisualCache.MaterialCacheEntry(diffuseMaterial, width, height);
    }

    protected virtual void UpdateVisual() {
        double value = NumericValue;
        string suffix = ValueSuffix;

        // Values are compared after rounding, so a LastValue of 41.6 and a new value of 42 count
        // as equal and nothing is redrawn.
        if (
            (int) System.Math.Round(value) == (int) System.Math.Round(LastValue) &&
            !ForceUpdate) {
            return;
        }

        ForceUpdate = false;
        LastValue = value;

        // The lambda captures the suffix read above, while the cache receives only the value.
        BillboardVisualCache.MaterialCacheEntry materialEntry = MaterialCache.GetOrAddMaterial(
            value,
            (numericValue) => CreateMaterialForValue(numericValue, suffix));

        Material = materialEntry.Material;
        Width = materialEntry.Width;
        // The billboard takes the rendered size, so its proportions match the drawn label.
        Height = materialEntry.Height;
    }
}
