/*
 * Renders an integer supplied by a subclass, followed by its suffix, as bold text on a filled
 * rectangle, optionally with a coloured dot above the text. The drawing becomes a frozen
 * DiffuseMaterial, and the billboard's Material, Width and Height are set from it. Each styling
 * dependency property routes its change to OnStylePropertyChanged, which clears the shared
 * MaterialCache, sets ForceUpdate and calls UpdateVisual. UpdateVisual skips the work when the
 * rounded value matches the rounded LastValue and no update is forced. The font-size overloads map
 * an image size or a visual scale to a clamped size, and only changes larger than 0.1 take effect.
 */
using MelraLin.WPF.Helpers;

using System;
using System.Globalization;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals
{
    /// <summary>
    /// Abstract base class for 3D billboard visuals that display numeric values (percentage, speed, etc.).
    /// Provides shared rendering, styling, and caching logic.
    /// </summary>
    public abstract class NumericBillboardVisual3D : BillboardVisual3D
    {
        /// <summary>
        /// Captured once in the constructor and passed to FormattedText as PixelsPerDip, so text is
        /// measured for the display DPI.
        /// </summary>
        private readonly DpiScale _dpiScale;
        /// <summary>
        /// Holds materials built from the current styling, which is why every style change clears
        /// it before re-rendering.
        /// </summary>
        protected readonly BillboardVisualCache MaterialCache;
        /// <summary>
        /// Starts at 0, so the first UpdateFontSize call with a size above 0.1 always applies.
        /// </summary>
        private double _lastFontSize;
        /// <summary>
        /// Holds the value from the last render that got past the skip check; UpdateVisual compares
        /// it after rounding.
        /// </summary>
        protected double LastValue;
        /// <summary>
        /// Set to push one render past the equal-value check; UpdateVisual resets it once it
        /// proceeds.
        /// </summary>
        protected bool ForceUpdate;

        /// <summary>
        /// Shared by every instance; CreateMaterialForValue draws all text with this bold Arial
        /// face.
        /// </summary>
        private static readonly Typeface BoldTypeface = new Typeface(
            new FontFamily("Arial"),
            FontStyles.Normal,
            FontWeights.Bold,
            FontStretches.Normal);

        #region Shared Styling Dependency Properties
        /// <summary>
        /// Each of the six styling properties below registers a change callback that calls
        /// OnStylePropertyChanged, so any style change discards cached materials and redraws.
        /// </summary>
        public static readonly DependencyProperty BackgroundProperty =
            For<NumericBillboardVisual3D>.Register(
                x => x.Background,
                Brushes.Transparent,
                (s, _) => s.OnStylePropertyChanged());

        public static readonly DependencyProperty ForegroundProperty =
            For<NumericBillboardVisual3D>.Register(
                x => x.Foreground,
                Brushes.White,
                (s, _) => s.OnStylePropertyChanged());

        /// <summary>
        /// Zero draws a plain rectangle; any positive value draws a rounded rectangle with this
        /// radius on both axes.
        /// </summary>
        public static readonly DependencyProperty BackgroundCornerRadiusProperty =
            For<NumericBillboardVisual3D>.Register(
                x => x.BackgroundCornerRadius,
                0.0,
                (s, _) => s.OnStylePropertyChanged());

        public static readonly DependencyProperty FontFamilyProperty =
            For<NumericBillboardVisual3D>.Register(
                x => x.FontFamily,
                new FontFamily("Arial"),
                (s, _) => s.OnStylePropertyChanged());

        public static readonly DependencyProperty FontSizeProperty =
            For<NumericBillboardVisual3D>.Register(
                x => x.FontSize,
                12.0,
                (s, _) => s.OnStylePropertyChanged());

        /// <summary>
        /// Applied on every side of the text, and halved when a dot is drawn.
        /// </summary>
        public static readonly DependencyProperty PaddingProperty =
            For<NumericBillboardVisual3D>.Register(
                x => x.Padding,
                10.0,
                (s, _) => s.OnStylePropertyChanged());
        #endregion

        #region Shared Styling CLR Properties
        public Brush Background
        {
            get => (Brush)GetValue(BackgroundProperty);
            set => SetValue(BackgroundProperty, value);
        }

        public Brush Foreground
        {
            get => (Brush)GetValue(ForegroundProperty);
            set => SetValue(ForegroundProperty, value);
        }

        public double BackgroundCornerRadius
        {
            get => (double)GetValue(BackgroundCornerRadiusProperty);
            set => SetValue(BackgroundCornerRadiusProperty, value);
        }

        public FontFamily FontFamily
        {
            get => (FontFamily)GetValue(FontFamilyProperty);
            set => SetValue(FontFamilyProperty, value);
        }

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public double Padding
        {
            get => (double)GetValue(PaddingProperty);
            set => SetValue(PaddingProperty, value);
        }
        #endregion

        /// <summary>
        /// The numeric value being displayed — implemented by subclasses.
        /// </summary>
        protected abstract int NumericValue { get; }

        /// <summary>
        /// The suffix appended to the displayed value (e.g. "%", "°/s", etc.).
        /// </summary>
        protected abstract string ValueSuffix { get; }

        #region Constructor
        /// <summary>
        /// Gives each instance its own new, default-constructed cache.
        /// </summary>
        protected NumericBillboardVisual3D()
            : this(new BillboardVisualCache())
        {
        }

        /// <summary>
        /// Subclasses can pass a preconfigured cache; the percentage billboard passes one built
        /// with its 0 to 100 range.
        /// </summary>
        protected NumericBillboardVisual3D(BillboardVisualCache materialCache)
        {
            // This DrawingVisual is created only to query the DPI scale.
            var stub = new DrawingVisual();
            _dpiScale = VisualTreeHelper.GetDpi(stub);
            MaterialCache = materialCache;
        }
        #endregion

        /// <summary>
        /// Changes of 0.1 or less from the last requested size are ignored. For example, going from
        /// 12 to 12.05 does nothing. Setting FontSize fires the property callback, and
        /// OnStylePropertyChanged then runs once more explicitly.
        /// </summary>
        public void UpdateFontSize(double newFontSize)
        {
            if (Math.Abs(_lastFontSize - newFontSize) > 0.1)
            {
                _lastFontSize = newFontSize;
                FontSize = newFontSize;
                OnStylePropertyChanged();
            }
        }

        /// <summary>
        /// Updates the FontSize from the image's smaller dimension, clamped between 8 and 16.
        /// </summary>
        public void UpdateFontSize(MelraLin.Utils.Types.Size imageSize, double scale = 0.75)
        {
            // For a 1920 by 1080 image: 1080 / 60 = 18, and 18 × 0.75 = 13.5, which stays as is.
            // For 800 by 600: 600 / 60 = 10, and 10 × 0.75 = 7.5, which is clamped up to 8.
            var smallerDimension = Math.Min(imageSize.Width, imageSize.Height);
            var requestedFontSize = smallerDimension / 60.0;
            var fontSize = Math.Max(8, Math.Min(16, requestedFontSize * scale)); // Cap between 8 and 16
            UpdateFontSize(fontSize);
        }

        /// <summary>
        /// Updates the FontSize from the visual scale, clamped between 6 and 16.
        /// </summary>
        public void UpdateFontSize(float visualScale, double scale = 0.75)
        {
            // A visualScale of 0.75 gives imageScale 1, then 10, then 10 × 0.75 = 7.5. A
            // visualScale of 0.3 gives 0.4, then 4, then 3, which is clamped up to 6.
            var imageScale = visualScale / 0.75f;
            var requestedFontSize = imageScale * 10.0f;
            var fontSize = Math.Max(6, Math.Min(16, requestedFontSize * scale)); // Cap between 6 and 16
            UpdateFontSize(fontSize);
        }

        /// <summary>
        /// The cache is cleared before UpdateVisual so that stale materials are not reused.
        /// ForceUpdate makes an unchanged value redraw with the new style.
        /// </summary>
        protected virtual void OnStylePropertyChanged()
        {
            MaterialCache.Clear();
            ForceUpdate = true;

            UpdateVisual();
        }

        /// <summary>
        /// Creates a rendered material (DiffuseMaterial) for the given numeric value.
        /// </summary>
        protected BillboardVisualCache.MaterialCacheEntry CreateMaterialForValue(double numericValue, string suffix)
        {
            return CreateMaterialForValue(numericValue, suffix, null);
        }

        /// <summary>
        /// Lays out the optional dot, then the text, inside a padded background, and returns the
        /// material together with its drawn size.
        /// </summary>
        protected BillboardVisualCache.MaterialCacheEntry CreateMaterialForValue(double numericValue, string suffix, Color? dotColor)
        {
            // Interpolation formats the double with the current culture; whole numbers print
            // without decimals, so 42 with "%" gives "42%".
            var text = $"{numericValue}{suffix}";
            var drawingVisual = new DrawingVisual();

            using (var context = drawingVisual.RenderOpen())
            {
                var foreground = Foreground;
                var background = Background;
                var fontSize = FontSize;
                var padding = Padding;
                var cornerRadius = BackgroundCornerRadius;
                var typeface = BoldTypeface;
                var dpi = _dpiScale.PixelsPerDip;

                var formattedText = new FormattedText(
                    text,
                    CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    typeface,
                    fontSize,
                    foreground,
                    dpi);

                // With font size 12 and a dot colour, the diameter and spacing are each 2.4,
                // dotsHeight is 7.2, and padding 10 becomes 5.
                double dotDiameter = dotColor.HasValue ? fontSize * 0.2 : 0;
                double dotSpacing = dotColor.HasValue ? fontSize * 0.2 : 0;
                double dotsHeight = dotColor.HasValue ? dotDiameter * 2 + dotSpacing : 0;
                double horizontalPadding = dotColor.HasValue ? padding * 0.5 : padding;

                // The width is the wider of the text and the dot area, plus padding on both sides.
                // The height stacks the text and the dot area, and horizontalPadding is reused as
                // the top and bottom padding.
                double totalWidth = Math.Max(formattedText.Width, dotDiameter * 2) + horizontalPadding * 2;
                double totalHeight = formattedText.Height + dotsHeight + horizontalPadding * 2;

                var rect = new Rect(0, 0, totalWidth, totalHeight);

                if (cornerRadius > 0)
                {
                    context.DrawRoundedRectangle(background, null, rect, cornerRadius, cornerRadius);
                }
                else
                {
                    context.DrawRectangle(background, null, rect);
                }

                double currentY = horizontalPadding;

                if (dotColor.HasValue)
                {
                    var dotCenterX = totalWidth / 2;
                    // DrawEllipse takes radii, so the dot spans 2 × dotDiameter, which dotsHeight
                    // reserves along with dotSpacing.
                    var dotCenterY = currentY + dotDiameter * 1.2; // Adjust the vertical position of the dot
                    
                    // Freezing makes the brush immutable, so WPF skips change tracking for it.
                    var brush = new SolidColorBrush(dotColor.Value);
                    if (brush.CanFreeze)
                        brush.Freeze();
                    context.DrawEllipse(brush, null, new Point(dotCenterX, dotCenterY), dotDiameter, dotDiameter);
                    
                    currentY += dotsHeight;
                }

                // Centres the text horizontally, directly below the dot area or the top padding.
                double x = (totalWidth - formattedText.Width) / 2;
                double y = currentY;
                context.DrawText(formattedText, new Point(x, y));
            }

            // A frozen brush and material can be shared across visuals and threads, which lets one
            // cache entry serve repeated renders.
            var imageBrush = new VisualBrush(drawingVisual);
            if (imageBrush.CanFreeze) imageBrush.Freeze();

            var material = new DiffuseMaterial(imageBrush);
            if (material.CanFreeze) material.Freeze();

            // The size comes from the drawn content and is returned with the material so the
            // billboard matches the drawing's proportions.
            double width = drawingVisual.ContentBounds.Width;
            double height = drawingVisual.ContentBounds.Height;

            return new BillboardVisualCache.MaterialCacheEntry(material, width, height);
        }

        /// <summary>
        /// Updates the billboard visual overlay with the cached or newly rendered material.
        /// </summary>
        protected virtual void UpdateVisual()
        {
            // Both sides are rounded before comparing. With LastValue 41.6 and a current value of
            // 42, both round to 42, so nothing happens unless ForceUpdate is set.
            double numericValue = NumericValue;
            var suffix = ValueSuffix;

            var roundedCurrent = (int)Math.Round(numericValue);
            var roundedLast = (int)Math.Round(LastValue);

            if (roundedCurrent == roundedLast && !ForceUpdate)
                return;

            ForceUpdate = false;
            LastValue = numericValue;

            // Looks up the material by value; the lambda, which captures the current suffix, is
            // handed to the cache as the factory for that value.
            var entry = MaterialCache.GetOrAddMaterial(numericValue, (n) => CreateMaterialForValue(n, suffix));
            Material = entry.Material;
            Width = entry.Width;
            Height = entry.Height;
        }
    }
}
