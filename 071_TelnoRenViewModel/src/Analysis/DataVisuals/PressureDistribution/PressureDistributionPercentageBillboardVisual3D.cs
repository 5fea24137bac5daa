using HelixToolkit.Wpf;
using MelraLin.Utils.Types;
using TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.PressureDistribution;

/// <summary>
/// A 3D billboard visual that displays a percentage value. 
/// Extends BillboardVisual3D to always face the camera and adds percentage display functionality.
/// </summary>
public sealed class PressureDistributionPercentageBillboardVisual3D : BillboardVisual3D, IVisual3DTooltip
{
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the PressureDistributionPercentageBillboardVisual3D class.
    /// </summary>
    public PressureDistributionPercentageBillboardVisual3D(Size imageSize, double scale = 1.0)
    {
        // Create the percentage visual
        _percentageVisual = new PercentageBillboardVisual3D
        {
            Background = _background,
            Foreground = _foreground,
            BackgroundCornerRadius = _backgroundCornerRadius,
            Padding = _padding
        };

        // The cache is generated right after sizing so the first value shown needs no extra
        // rendering.
        UpdateFontSize(imageSize, scale);

        // Pre-generate the cache to avoid any latency when displaying
        _percentageVisual.PreGenerateCache();

        // Center the text anchor
        _percentageVisual.Position = new Point3D(0, 0, 0);

        _visualModel = new ModelVisual3D();
        _visualModel.Children.Add(_percentageVisual);
        Children.Add(_visualModel);

        // Make the billboard itself transparent so it doesn't render a default surface
        Material = new DiffuseMaterial(Brushes.Transparent);
    }

    /// <summary>
    /// Updates the font size based on the image size and scale and pre-generates the cache.
    /// </summary>
    public void UpdateFontSize(Size imageSize, double scale = 1.0)
    {
        double reconstructedGffWidth = imageSize.Width / 2.0;
        // Same sizing rule as the text billboard: 0.025 × image height × scale. The size is stored
        // and the cache regenerated, because cached images depend on font size.
        _currentFontSize = DESIRED_WORLD_HEIGHT * reconstructedGffWidth * scale * ((float)imageSize.Height / (float)imageSize.Width);
        _percentageVisual.UpdateFontSize(_currentFontSize);
        _percentageVisual.PreGenerateCache();
    }
    #endregion

    #region Properties

    /// <summary>Gets or sets the Value.</summary>
    public int Value
    {
        get => _percentageVisual.Value;
        set => _percentageVisual.Value = value;
    }

    /// <summary>
    /// Updates the value from a 0.0-1.0 fraction and regenerates the visual
    /// </summary>
    public void UpdateFromFraction(double fraction)
    {
        _percentageVisual.UpdateFromFraction(fraction);
    }

    /// <summary>
    /// Gets or sets the text displayed on the billboard. 
    /// If the text ends with '%', it will be parsed as a percentage and delegated to PercentageBillboardVisual3D.Value.
    /// Otherwise, it will attempt to parse as a double fraction (0.0-1.0) and use UpdateFromFraction.
    /// </summary>
    public string Text
    {
        get => $"{_percentageVisual.Value}%";
        set
        {
            // Null resets the value to 0. Text matching neither accepted form is ignored and the
            // current value is kept.
            if (value == null)
            {
                _percentageVisual.Value = 0;
                return;
            }

            // First, try to parse as a percentage (e.g., "50%, " "75%")
            if (value.EndsWith('%') && int.TryParse(value.TrimEnd('%'), out int percentageValue))
            {
                _percentageVisual.Value = percentageValue;
            }
            // If not a percentage, try to parse as a double fraction (0.0-1.0)
            else if (double.TryParse(value, out double doubleValue) && doubleValue >= 0.0 && doubleValue <= 1.0)
            {
                _percentageVisual.UpdateFromFraction(doubleValue);
            }
        }
    }

    /// <summary>Gets or sets the Position.</summary>
    public new Point3D Position
    {
        get => base.Position;
        set
        {
            base.Position = value;
            if (_visualModel != null)
            {
                _visualModel.Transform = new TranslateTransform3D(value.X, value.Y, value.Z);
            }
        }
    }

    /// <summary>Gets or sets the Background.</summary>
    public Brush Background
    {
        get => _background;
        set
        {
            _background = value;
            // Any style change regenerates the cache, because the cached images contain these
            // brushes and sizes.
            if (_percentageVisual != null)
            {
                _percentageVisual.Background = value;
                _percentageVisual.PreGenerateCache();
            }
        }
    }

    /// <summary>Gets or sets the Foreground.</summary>
    public Brush Foreground
    {
        get => _foreground;
        set
        {
            _foreground = value;
            if (_percentageVisual != null)
            {
                _percentageVisual.Foreground = value;
                _percentageVisual.PreGenerateCache();
            }
        }
    }

    /// <summary>Gets or sets the BackgroundCornerRadius.</summary>
    public double BackgroundCornerRadius
    {
        get => _backgroundCornerRadius;
        set
        {
            _backgroundCornerRadius = value;
            if (_percentageVisual != null)
            {
                _percentageVisual.BackgroundCornerRadius = value;
                _percentageVisual.PreGenerateCache();
            }
        }
    }

    /// <summary>Gets or sets the Padding.</summary>
    public double Padding
    {
        get => _padding;
        set
        {
            _padding = value;
            if (_percentageVisual != null)
            {
                _percentageVisual.Padding = value;
                _percentageVisual.PreGenerateCache();
            }
        }
    }

    #endregion

    #region IVisual3DTooltip Implementation

    /// <summary>
    /// Gets or sets the description text for the tooltip.
    /// </summary>
    public string? TooltipDescription
    {
        get => _tooltipDescription;
        set => _tooltipDescription = value;
    }

    /// <summary>
    /// Gets the tooltip text to display when hovering over this visual.
    /// </summary>
    public string? TooltipText
    {
        get
        {
            // Shows the same rounded value as the billboard, with the description in front when
            // one is set, e.g. "Heel: 60%".
            if (string.IsNullOrEmpty(_tooltipDescription))
            {
                return $"{Value}%";
            }

            return $"{_tooltipDescription}: {Value}%";
        }
    }

    #endregion

    #region Private Fields
    /// <summary>Desired text height relative to the image.</summary>
    private const double DESIRED_WORLD_HEIGHT = 0.05;
    /// <summary>Visual for percentage.</summary>
    private readonly PercentageBillboardVisual3D _percentageVisual;
    /// <summary>Visual for model.</summary>
    private readonly ModelVisual3D _visualModel;
    /// <summary>Current font size.</summary>
    private double _currentFontSize;
    /// <summary>Background brush.</summary>
    private Brush _background = BrushHelper.ChangeOpacity(Brushes.Black, 0.8);
    /// <summary>Foreground brush.</summary>
    private Brush _foreground = Brushes.White;
    /// <summary>Background corner radius.</summary>
    private double _backgroundCornerRadius = 5;
    /// <summary>Padding.</summary>
    private double _padding = 5;
    /// <summary>Tooltip description.</summary>
    private string? _tooltipDescription;

    #endregion
}
