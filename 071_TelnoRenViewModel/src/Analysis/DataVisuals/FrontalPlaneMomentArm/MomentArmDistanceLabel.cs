using System;
using System.Globalization;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using MelraLin.Utils.Types;
using UnitsNet;
using TelnoRen.ViewModel.Analysis.DataVisuals.Common;
using HelixToolkit.Wpf;
using Point = System.Windows.Point;
using Size = MelraLin.Utils.Types.Size;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.FrontalPlaneMomentArm;
// The Material.Icons package puts a root namespace Material that would hide WPF's type.
using Material = System.Windows.Media.Media3D.Material;

/// <summary>
/// Simple 3D visual for displaying signed moment arm distance as text.
/// Positive values are prefixed with '+', negative values with '-'.
/// Uses clean BillboardVisual3D for cleaner, simpler billboard implementation.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class MomentArmDistanceLabel : BillboardVisual3D
{
    // Cache expensive objects
    private static readonly DpiScale DpiScale;
    /// <summary>
    /// Shared by all labels; built once in the static constructor along with the DPI, which is read
    /// then and not refreshed later.
    /// </summary>
    private static readonly Typeface BoldTypeface;

    private readonly Brush _background = LabelStyling.TransparentBlackBackground;

    // Cache for formatted text (only reconstruct when text actually changes)
    private FormattedText _cachedFormattedText;
    private readonly Brush _foreground = LabelStyling.WhiteForeground;
    /// <summary>
    /// Used only when FormattedText is rebuilt, so a font size change has no effect until the
    /// displayed text changes.
    /// </summary>
    private double _currentFontSize = 12.0; // Default from FlyingLabel3D
    private string _lastDisplayedText;

    // Static constructor to initialize cached objects
    static MomentArmDistanceLabel()
    {
        BoldTypeface = new Typeface(new FontFamily("Arial"), FontStyles.Normal, FontWeights.Bold,
            FontStretches.Normal);
        DpiScale = VisualTreeHelper.GetDpi(new DrawingVisual());
    }

    // Reusable objects to eliminate per-frame allocations
    private readonly DrawingVisual _reusableVisual = new();
    private Material _cachedMaterial;

    public MomentArmDistanceLabel()
    {
        // Frozen so the brush can be shared and drawn without change tracking.
        _background?.Freeze();

        // No material until the first distance is set in UpdateDistance
        Material = null;
    }

    /// <summary>
    /// Updates font size based on view port dimensions using FlyingLabel3D algorithm.
    /// </summary>
    /// <param name="imageSize">Canvas dimensions in pixels.</param>
    /// <param name="scale">Size adjustment for readability (typically 1.0).</param>
    public void UpdateFontSize(Size imageSize, double scale = 0.75)
    {
        // Calculate font size based on canvas dimensions using FlyingLabel3D's proven algorithm
        // Using same approach as original FlyingLabel3D.FontSize property
        var size = Math.Min(imageSize.Width, imageSize.Height) / 60;

        // Apply size adjustment and set bounds like FlyingLabel3D
        _currentFontSize = Math.Max(8.0, Math.Min(16.0, size * scale));
    }

    /// <summary>
    /// Updates font size based on visual scale factor (alternative to Size-based method).
    /// </summary>
    /// <param name="visualScale">Visual scale factor from DataVisualsBaseVM.VisualScale.</param>
    /// <param name="scale">Size adjustment for readability (typically 0.75).</param>
    public void UpdateFontSize(float visualScale, double scale = 0.75)
    {
        // Convert visual scale to font size using reasonable bounds
        // Visual scale 0.75 = baseline size, so normalize to that
        var size = (visualScale / 0.75f) * 10.0; // Scale relative to original baseline

        // Apply size adjustment and set bounds
        _currentFontSize = Math.Max(6.0, Math.Min(16.0, size * scale));
    }

    /// <summary>
    /// Updates the displayed distance value and 3D position.
    /// </summary>
    /// <param name="distance">Moment arm distance, displayed in centimeters.</param>
    /// <param name="position">3D position where label should appear.</param>
    /// <param name="isPositiveTorqueSide">True if the moment arm creates positive torque.</param>
    public void UpdateDistance(Length distance, Point3D position, bool isPositiveTorqueSide)
    {
        // The value is shown as its magnitude to one decimal place; the sign comes only from the
        // torque side, so a zero distance still shows "+" or "-".
        var centimeters = distance.Centimeters;
        var sign = isPositiveTorqueSide ? "+" : "-"; // Use torque direction for sign
        var displayText = $"{sign}{Math.Abs(centimeters):F1}cm";

        // Check if text actually changed to avoid unnecessary reconstruction
        if (_lastDisplayedText != displayText)
        {
            _lastDisplayedText = displayText;

            // Regenerate material with new text and dimensions
            var (material, width, height) = CreateStyledMaterialCached(displayText);
            // Material, size and text are replaced only when the formatted string differs; moving
            // the label never rebuilds them.
            Material = material;
            Width = width;
            Height = height;
        }

        // Always update position (lightweight operation)
        Position = position;
    }

    /// <summary>
    /// Creates a styled material optimized for frequent updates.
    /// Caches FormattedText and reuses objects when text is the same.
    /// </summary>
    /// <param name="text">Text to display.</param>
    /// <returns>Tuple with material, width in WPF units, and height in WPF units.</returns>
    private (Material material, double width, double height) CreateStyledMaterialCached(string text)
    {
        // Reuse existing FormattedText if text is the same
        if (_cachedFormattedText == null || _cachedFormattedText.Text != text)
        {
            // Text is formatted with the current culture, so the decimal separator follows the
            // user's locale.
            _cachedFormattedText = new FormattedText(
                text,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                BoldTypeface,
                _currentFontSize,
                _foreground,
                DpiScale.PixelsPerDip);
        }

        // Reuse the same DrawingVisual instead of creating a new one
        using (var dc = _reusableVisual.RenderOpen())
        {
            // 10 units of padding per axis, half on each side; text 40 by 14 gives a 50 by 24
            // background.
            var paddingX = 10;
            var paddingY = 10;
            var width = _cachedFormattedText.Width + paddingX;
            var height = _cachedFormattedText.Height + paddingY;
            var rect = new Rect(0, 0, width, height);

            // Draw background
            dc.DrawRoundedRectangle(_background, null, rect, 5, 5);

            // Draw text centered in the padded area
            var textX = paddingX / 2.0;
            var textY = paddingY / 2.0;
            dc.DrawText(_cachedFormattedText, new Point(textX, textY));
        }

        // Create the material once; it reuses the same DrawingVisual
        if (_cachedMaterial == null)
        {
            // The brush wraps the one reused DrawingVisual, so later redraws of that visual show
            // through the same cached material.
            var brush = new VisualBrush(_reusableVisual);
            if (brush.CanFreeze)
            {
                brush.Freeze();
            }

            _cachedMaterial = new DiffuseMaterial(brush);
            if (_cachedMaterial.CanFreeze)
            {
                _cachedMaterial.Freeze();
            }
        }

        // Calculate dimensions from the DrawingVisual bounds
        var rawWidth = _reusableVisual.ContentBounds.Width;
        var rawHeight = _reusableVisual.ContentBounds.Height;
        
        // Size comes from the drawn content bounds, the padded rectangle, not from the text alone.
        return (_cachedMaterial, rawWidth, rawHeight);
    }
}
