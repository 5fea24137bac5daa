using HelixToolkit.Wpf;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using MelraLin.Utils.Types;
using TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.Common;

/// <summary>
///     Optimized percentage visual using BillboardVisual3D with cached self-drawing PercentageBillboardVisual3D
/// </summary>
public sealed class OptimizedPercentageBillboardVisual3D : BillboardVisual3D, IVisual3DTooltip
{
    // Constants for consistent sizing
    private const double DESIRED_WORLD_HEIGHT = 0.05;

    /// <summary>
    /// The inner visual draws the label itself; this billboard only keeps it facing the camera and
    /// positions it.
    /// </summary>
    private readonly PercentageBillboardVisual3D _percentageVisual;
    private readonly ModelVisual3D _visualModel;
    private double _currentFontSize;

    // Store the current styling properties
    private Brush _background = LabelStyling.TransparentBlackBackground;
    /// <summary>
    /// These defaults are copied into the inner visual when it is created, so the getters match
    /// what is drawn before any setter runs.
    /// </summary>
    private double _backgroundCornerRadius = 5.0;
    private Color? _dotColor;
    private Brush _foreground = LabelStyling.WhiteForeground;
    private double _padding = 5.0;
    private string? _tooltipDescription;

    /// <summary>
    ///     Creates an optimized percentage visual with initial font size for backwards compatibility
    /// </summary>
    /// <param name="imageSize">Size of the image</param>
    /// <param name="scale">Scale multiplier for font size</param>
    public OptimizedPercentageBillboardVisual3D(Size imageSize, double scale = 1.0) : this(imageSize, scale, true)
    {
    }

    /// <summary>
    ///     Creates an optimized percentage visual
    /// </summary>
    /// <param name="imageSize">Size of the image</param>
    /// <param name="scale">Scale multiplier for font size</param>
    /// <param name="setInitialFontSize">Whether to set initial font size (for backwards compatibility)</param>
    public OptimizedPercentageBillboardVisual3D(Size imageSize, double scale = 1.0, bool setInitialFontSize = true)
    {
        // Initialize with default styling values
        _percentageVisual = new PercentageBillboardVisual3D
        {
            Background = _background,
            Foreground = _foreground,
            BackgroundCornerRadius = _backgroundCornerRadius,
            Padding = _padding,
            DotColor = _dotColor
        };

        // When false, the font size stays unset and no cache is built until UpdateFontSize is
        // called.
        if (setInitialFontSize)
        {
            UpdateFontSize(imageSize, scale);
            _percentageVisual.PreGenerateCache();
        }

        // The inner visual stays at the local origin; world placement comes from the container's
        // transform set in Position.
        _percentageVisual.Position = new Point3D(0, 0, 0);

        // Create a ModelVisual3D container to hold our 3D visual
        _visualModel = new ModelVisual3D();
        // The extra container is needed so Position can translate the label with a transform
        // without moving the inner visual's own coordinates.
        _visualModel.Children.Add(_percentageVisual);

        // Add our model to the billboard's children
        Children.Add(_visualModel);

        // Apply transparent material to the BillboardVisual3D
        Material = null;
    }

    /// <summary>
    ///     Updates font size and refreshes cache
    /// </summary>
    /// <param name="imageSize">Image size</param>
    /// <param name="scale">Scale multiplier</param>
    public void UpdateFontSize(Size imageSize, double scale = 1.0)
    {
        var halfImageWidth = imageSize.Width / 2.0;
        // World-height fraction times half the image width, scaled by the aspect ratio. For a
        // 1920x1080 image at scale 1: 0.05 * 960 * 0.5625 = 27.
        _currentFontSize = DESIRED_WORLD_HEIGHT * halfImageWidth * scale * ((float)imageSize.Height / (float)imageSize.Width);
        _percentageVisual.UpdateFontSize(_currentFontSize);

        // The cache is rebuilt before the value bounce below, so the forced re-render draws with
        // glyphs at the new size.
        _percentageVisual.PreGenerateCache();

        // Refresh the display with the new font size
        int currentValue = _percentageVisual.Value;
        // Setting the same value again may be ignored as no change, so a sentinel that is never a
        // real percentage is set first to force a redraw.
        _percentageVisual.Value = -999; // Force a change
        _percentageVisual.Value = currentValue; // This forces a re-render with the new font size
    }

    /// <summary>
    ///     Gets or sets the percentage value (0-100)
    /// </summary>
    public int Value
    {
        get => _percentageVisual.Value;
        set => _percentageVisual.Value = value;
    }

    /// <summary>
    ///     Updates the percentage from a fraction (0.0-1.0)
    /// </summary>
    /// <param name="fraction">The fraction to convert to percentage</param>
    public void UpdateFromFraction(double fraction)
    {
        _percentageVisual.UpdateFromFraction(fraction);
    }

    /// <summary>
    ///     Gets or sets the percentage as text
    /// </summary>
    public string Text
    {
        // The value is always shown as a whole number followed by "%".
        get => $"{_percentageVisual.Value}%";
        set
        {
            // Null resets the label to 0 instead of leaving the old value.
            if (value == null)
            {
                _percentageVisual.Value = 0;
                return;
            }

            // Try to parse as an integer percentage first (e.g., "50%")
            int percentValue;
            // "50%" is read as a whole percentage. Values over 100 or below 0 are passed on
            // without a range check.
            if (value.EndsWith('%') && int.TryParse(value.TrimEnd('%'), out percentValue))
            {
                _percentageVisual.Value = percentValue;
            }
            // If not a direct percentage, try to parse as a float (0.0-1.0)
            else
            {
                double fraction;
                // Text without "%" is accepted only as a fraction from 0 to 1, so "0.5" shows 50%.
                // Anything else is ignored and the old value stays.
                if (double.TryParse(value, out fraction) && fraction is >= 0 and <= 1)
                {
                    _percentageVisual.UpdateFromFraction(fraction);
                }
            }
        }
    }

    /// <summary>
    ///     Gets or sets the 3D position in world coordinates
    /// </summary>
    public new Point3D Position
    {
        get => base.Position;
        set
        {
            base.Position = value;

            // Update the model visual transform
            if (_visualModel != null)
            {
                _visualModel.Transform = new TranslateTransform3D(value.X, value.Y, value.Z);
            }
        }
    }

    /// <summary>
    ///     Gets or sets the background brush for the percentage text.
    ///     Default is semi-transparent black.
    /// </summary>
    public Brush Background
    {
        get => _background;
        set
        {
            _background = value;
            // Setters can also run before the inner visual exists; the value kept in the field is
            // then used when it is created.
            if (_percentageVisual != null)
            {
                _percentageVisual.Background = value;
                // Every style change rebuilds the whole cache, so changing several styles in a row
                // repeats the work.
                _percentageVisual.PreGenerateCache(); // Regenerate cache with new style
            }
        }
    }

    /// <summary>
    ///     Gets or sets the foreground (text) brush for the percentage.
    ///     Default is white for good contrast with dark backgrounds.
    /// </summary>
    public Brush Foreground
    {
        get => _foreground;
        set
        {
            _foreground = value;
            if (_percentageVisual != null)
            {
                _percentageVisual.Foreground = value;
                _percentageVisual.PreGenerateCache(); // Regenerate cache with new style
            }
        }
    }

    /// <summary>
    ///     Gets or sets the corner radius for the background rectangle.
    ///     Default value is 5.0.
    /// </summary>
    public double BackgroundCornerRadius
    {
        get => _backgroundCornerRadius;
        set
        {
            _backgroundCornerRadius = value;
            if (_percentageVisual != null)
            {
                _percentageVisual.BackgroundCornerRadius = value;
                _percentageVisual.PreGenerateCache(); // Regenerate cache with new style
            }
        }
    }

    /// <summary>
    ///     Gets or sets the background padding around the percentage character.
    ///     Default value is 5.0.
    /// </summary>
    public double Padding
    {
        get => _padding;
        set
        {
            _padding = value;
            if (_percentageVisual != null)
            {
                _percentageVisual.Padding = value;
                _percentageVisual.PreGenerateCache(); // Regenerate cache with new style
            }
        }
    }

    /// <summary>
    ///     Gets or sets the color of the centered dot of the percentage character.
    ///     If null, the Foreground brush is used to draw the dot.
    /// </summary>
    public Color? DotColor
    {
        get => _dotColor;
        set
        {
            _dotColor = value;
            if (_percentageVisual != null)
            {
                _percentageVisual.DotColor = value;
                _percentageVisual.PreGenerateCache(); // Regenerate cache with new style
            }
        }
    }

    /// <summary>
    ///     Description of what the percentage represents for tooltip display.
    /// </summary>
    public string? TooltipDescription
    {
        get => _tooltipDescription;
        set => _tooltipDescription = value;
    }

    /// <summary>
    ///     Gets or sets the total force magnitude for tooltip calculation.
    ///     When set, enables enhanced tooltip showing actual force magnitude.
    /// </summary>
    public double TotalForceMagnitude { get; set; }

    /// <summary>
    ///     Gets or sets the component force magnitude for tooltip calculation.
    /// </summary>
    public double ComponentForceMagnitude { get; set; }

    /// <summary>
    ///     Gets the tooltip text for this percentage.
    ///     If TotalForceMagnitude is set and greater than 0, shows force magnitude and percentage.
    ///     Otherwise shows just the percentage.
    /// </summary>
    public string TooltipText => TotalForceMagnitude > 0
        ? $"{(string.IsNullOrEmpty(_tooltipDescription)
            ? ""
            : _tooltipDescription + ": ")}{Value:F0}% of total force ({ComponentForceMagnitude:F0} N)"
        : string.IsNullOrEmpty(_tooltipDescription)
            ? $"{Value}%"
            : $"{_tooltipDescription}: {Value}%";
}
