using HelixToolkit.Wpf;
using MelraLin.Utils.Types;
using TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.PressureDistribution;

/// <summary>
/// A 3D billboard text visual for pressure distribution analysis that always faces the camera.
/// Uses CustomBillBoardTextVisual3D internally.
/// </summary>
public sealed class PressureDistributionBillboardTextVisual3D : BillboardVisual3D, IVisual3DTooltip
{
    #region Fields

    private const double DESIRED_WORLD_HEIGHT = 0.05;

    private readonly CustomBillBoardTextVisual3D _textVisual;
    private readonly ModelVisual3D _visualModel;
    private Brush _background = BrushHelper.ChangeOpacity(Brushes.Black, 0.8);
    private Brush _foreground = Brushes.White;
    private double _backgroundCornerRadius = 5;
    private double _padding = 5;

    #endregion

    #region Constructor

    /// <summary>Initializes a new instance.</summary>
    public PressureDistributionBillboardTextVisual3D(Size imageSize, double scale = 1.0)
    {
        // Create the text visual
        _textVisual = new CustomBillBoardTextVisual3D
        {
            Background = _background,
            Foreground = _foreground,
            BackgroundCornerRadius = _backgroundCornerRadius,
            Padding = _padding
        };

        UpdateFontSize(imageSize, scale);

        // Center the text anchor
        _textVisual.Position = new Point3D(0, 0, 0);

        _visualModel = new ModelVisual3D();
        _visualModel.Children.Add(_textVisual);
        Children.Add(_visualModel);

        // Make the billboard itself transparent so it doesn't render a default surface
        Material = new DiffuseMaterial(Brushes.Transparent);
    }

    /// <summary>
    /// Updates the font size based on the image size and scale.
    /// </summary>
    public void UpdateFontSize(Size imageSize, double scale = 1.0)
    {
        // The font height is a fixed fraction of half the image width, scaled by the aspect ratio,
        // which works out to 0.025 × Height × scale. For example, 1920×1080 at scale 1 gives 0.05
        // × 960 × 0.5625 = 27. The float casts reduce the precision of the ratio.
        double reconstructedGffWidth = imageSize.Width / 2.0;
        double desiredWorldHeight = DESIRED_WORLD_HEIGHT * reconstructedGffWidth * scale * ((float)imageSize.Height / (float)imageSize.Width);
        _textVisual.FontSize = desiredWorldHeight;
    }

    #endregion

    #region Properties

    /// <summary>Gets or sets the Text.</summary>
    public string Text
    {
        get => _textVisual.Text;
        set
        {
            _textVisual.Text = value;

        }
    }

    /// <summary>Gets or sets the Position.</summary>
    public new Point3D Position
        {
            get => base.Position;
            set
            {
                // The inner model is moved by a transform as well as setting base.Position, so the
                // text anchored at the origin follows the billboard.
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
            // These null checks cover calls made before the constructor has assigned _textVisual.
            if (_textVisual != null)
            {
                _textVisual.Background = value;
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
            if (_textVisual != null)
            {
                _textVisual.Foreground = value;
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
            if (_textVisual != null)
            {
                _textVisual.BackgroundCornerRadius = value;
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
            if (_textVisual != null)
            {
                _textVisual.Padding = value;
            }
        }
    }

    #endregion

    #region IVisual3DTooltip

    private string? _tooltipText;

    /// <summary>Gets or sets the tooltip text.</summary>
    public string? TooltipText
    {
        // If no tooltip is set, or it is set to null, the displayed text is shown instead.
        get => _tooltipText ?? Text; // Fall back to Text if no custom tooltip
        set => _tooltipText = value;
    }

    #endregion
}
