using System;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;
using MelraLin.Utils.Types;
using ViewSize3 = MelraLin.Utils.Types.Size;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.Common
{
    /// <summary>
    /// Optimized percentage billboard that pre-generates and caches all possible percentage values.
    /// This provides much better performance when updating from stream data.
    /// </summary>
    
    public sealed class OptimizedPercentageBillboardVisual3D : HelixToolkit.Wpf.BillboardVisual3D,
        IVisual3DTooltip
    {
        private readonly PercentageBillboardVisual3D _percentageVisual;
        private readonly ModelVisual3D _visualModel;
        private double _currentFontSize;
        private const double DESIRED_WORLD_HEIGHT = 0.05;

        // Appearance properties
        private Brush _background;
        private Brush _foreground;
        private double _backgroundCornerRadius;
        private double _padding;
        private Color? _dotColor;

        // Tooltip description property
        private string _tooltipDescription;

        /// <summary>
        /// The two constructors share an optional scale parameter. A call that passes only an image
        /// size, or an image size and a scale, fits both signatures.
        /// </summary>
        public OptimizedPercentageBillboardVisual3D(ViewSize3 imageSize, double scale = 1.0)
               : this(imageSize, scale, true) { }

        public OptimizedPercentageBillboardVisual3D(ViewSize3 imageSize, double scale = 1.0, bool setInitialFontSize = true)
        {
            // Initialize appearance defaults
            _background = LabelStyling.TransparentBlackBackground;
            _foreground = LabelStyling.WhiteForeground;
            _backgroundCornerRadius = 5.0;
            _padding = 5.0;
            _dotColor = null; // No dot by default

            // Create the percentage visual
            _percentageVisual = new PercentageBillboardVisual3D
            {
                Background = _background,
                Foreground = _foreground,
                BackgroundCornerRadius = _backgroundCornerRadius,
                Padding = _padding,
                DotColor = _dotColor
            };
            
            // When this is false, the font size is never set and the cache is not filled here. The
            // caller must call UpdateFontSize before the label can draw at its proper size.
            if (setInitialFontSize)
            {
                UpdateFontSize(imageSize, scale);
                _percentageVisual.PreGenerateCache();
            }

            // Set initial position
            _percentageVisual.Position = new Point3D(0, 0, 0);

            // Add to 3D scene
            _visualModel = new ModelVisual3D();
            _visualModel.Children.Add(_percentageVisual);
            // The label sits inside its own ModelVisual3D so that Position can move it with a
            // single transform on that container.
            Children.Add(_visualModel);
            
            // Remove any material since we're not using surfaces
            Material = null;
        }

        /// <summary>
        /// Update font size and invalidate cache (requires regeneration)
        /// </summary>
        public void UpdateFontSize(ViewSize3 imageSize, double scale = 1.0)
        {
            double editorHealf = imageSize.Width / 2.0;
            // Worked example: a 1000x500 image at scale 1 gives 0.05 * 500 * 1 * 0.5 = 12.5. So
            // the font grows with half the width and shrinks with the aspect ratio. The casts to
            // float drop some precision before the ratio is taken.
            _currentFontSize = DESIRED_WORLD_HEIGHT * editorHealf * scale * ((float)imageSize.Height / (float)imageSize.Width);

            _percentageVisual.UpdateFontSize(_currentFontSize);

            // The cache is rebuilt after every font size change, so this call is costly. Avoid
            // calling it per frame or on every stream update.
            _percentageVisual.PreGenerateCache();
                     
            // The value is set to -999 and then restored so that the inner visual sees a change.
            // Setting the same value again may not redraw it at the new font size.
            int currentValue = _percentageVisual.Value; // Temporarily change value to force update

            _percentageVisual.Value = -999;
            _percentageVisual.Value = currentValue; // Restore original value
        }
        
        /// <summary>
        /// Primary method for updating percentage - uses cached values for instant updates.
        /// </summary>
        public int Value
        {
            get => _percentageVisual.Value;
            set => _percentageVisual.Value = value;
        }

        /// <summary>
        /// Convenience method for updating from fractional values (0-1).
        /// </summary>
        public void UpdateFromFraction(double fraction)
        {
            _percentageVisual.UpdateFromFraction(fraction);
        }

        /// <summary>
        /// Compatibility property for existing code that uses Text.
        /// Attempts to parse the text as a percentage value.
        /// </summary>
        public string Text
        {
            get => $"{_percentageVisual.Value}%";
            set
            {
                // Null clears the label to 0% and does not leave the old value in place.
                if (value == null)
                {
                    _percentageVisual.Value = 0;
                    return;
                }

                // A value like "42%" is read as a whole percentage. A plain number is read as a
                // fraction only when it is between 0 and 1. Any other text leaves the value
                // unchanged.
                if (value.EndsWith('%') && int.TryParse(value.TrimEnd('%'), out int intValue))
                {
                    _percentageVisual.Value = intValue;
                }
                else if (double.TryParse(value, out double doubleValue) && doubleValue >= 0 && doubleValue <= 1)
                {
                    _percentageVisual.UpdateFromFraction(doubleValue);
                }
            }
        }

        public new Point3D Position
        {
            get => base.Position;
            set
            {
                base.Position = value;
                if (_visualModel != null)
                {
                    // The transform is replaced each time rather than changed in place. The null
                    // check covers calls made before the constructor has created the container.
                    _visualModel.Transform = new TranslateTransform3D(value.X, value.Y, value.Z);
                }
            }
        }

        // Appearance properties

        public Brush Background
        {
            get => _background;
            set
            {
                _background = value;
                if (_percentageVisual != null)
                {
                    _percentageVisual.Background = value;
                    // Every appearance setter rebuilds the whole cache. Set several properties in
                    // a row and the cache is rebuilt once per property.
                    _percentageVisual.PreGenerateCache(); // Regenerate cache with new background
                }
            }
        }

        public Brush Foreground
        {
            get => _foreground;
            set
            {
                _foreground = value;
                if (_percentageVisual != null)
                {
                    _percentageVisual.Foreground = value;
                    _percentageVisual.PreGenerateCache(); // Regenerate cache with new foreground
                }
            }
        }

        public double BackgroundCornerRadius
        {
            get => _backgroundCornerRadius;
            set
            {
                _backgroundCornerRadius = value;
                if (_percentageVisual != null)
                {
                    _percentageVisual.BackgroundCornerRadius = value;
                    _percentageVisual.PreGenerateCache(); // Regenerate cache with new corners
                }
            }
        }

        public double Padding
        {
            get => _padding;
            set
            {
                _padding = value;
                if (_percentageVisual != null)
                {
                    _percentageVisual.Padding = value;
                    _percentageVisual.PreGenerateCache(); // Regenerate cache with new padding
                }
            }
        }

        public Color? DotColor
        {
            get => _dotColor;
            set
            {
                _dotColor = value;
                if (_percentageVisual != null)
                {
                    _percentageVisual.DotColor = value;
                    _percentageVisual.PreGenerateCache(); // Regenerate cache with new dot color
                }
            }
        }

        /// <summary>
        /// Optional description to display in tooltip (e.g., "Average % of Total", "Right Weight")
        /// </summary>
        public string TooltipDescription
        {
            get => _tooltipDescription;
            set => _tooltipDescription = value;
        }

        /// <summary>
        /// Total force magnitude (for calculating actual component force in N when showing percentage)
        /// </summary>
        public double TotalForceMagnitude { get; set; }

        /// <summary>
        /// Component force magnitude in N (used for tooltips when total > 0)
        /// </summary>
        public double ComponentForceMagnitude { get; set; }

        /// <summary>
        /// Tooltip text for picking system integration
        /// </summary>
        public string TooltipText
        {
            get
            {
                // The force wording and newtons appear only when a positive total is set. With a
                // zero or negative total, only the percentage and the optional description are
                // shown.
                if (TotalForceMagnitude > 0)
                {
                    // An empty description adds no leading ": " to the tooltip.
                    string description = string.IsNullOrEmpty(_tooltipDescription) ? "" : _tooltipDescription + ": ";
                    return $"{description}{Value:F0}% of total force ({ComponentForceMagnitude:F0} N)";
                }
                else
                {
                    if (string.IsNullOrEmpty(_tooltipDescription))
                    {
                        return $"{Value}%";
                    }
                    else
                    {
                        return $"{_tooltipDescription}: {Value}%";
                    }
                }
            }
        }
    }
}
