/*
 * Shows a billboard text label whose font size is derived from an image size and a scale factor,
 * so text keeps a similar size relative to that image. The text itself is a
 * CustomBillBoardTextVisual3D placed at the origin inside a ModelVisual3D, and the Position setter
 * moves that wrapper with a translate transform. Style properties are kept in local fields and
 * forwarded to the inner text visual, and the tooltip falls back to the displayed text.
 */
using HelixToolkit.Wpf;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.WPF.Helpers;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;
using TelnoRen.ViewModel.Interfaces.Analysis.VideoAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Size = MelraLin.Utils.Types.Size;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.PressureDistribution
{
    /// <summary>
    /// Wrapper for CustomBillBoardTextVisual3D that provides automatic font size calculation
    /// to maintain consistent world-space height
    /// </summary>
    public sealed class PressureDistributionBillboardTextVisual3D : BillboardVisual3D, IVisual3DTooltip
    {
        private string _tooltipText;
        /// <summary>
        /// Height factor used by UpdateFontSize, multiplied by half the image width.
        /// </summary>
        private const double DESIRED_WORLD_HEIGHT = 0.05; // Desired height in world units
        private readonly CustomBillBoardTextVisual3D _textVisual;
        private readonly ModelVisual3D _visualModel;

        // Properties that need to be accessible
        private Brush _background;
        private Brush _foreground;
        private double _backgroundCornerRadius;
        private double _padding;

        /// <summary>
        /// The constructor sets the style fields and the inner visual's values together, so the
        /// getters match the text visual from the start.
        /// </summary>
        public PressureDistributionBillboardTextVisual3D(Size imageSize, double scale = 1f)
        {
            // Initialize properties
            _background = BrushHelper.ChangeOpacity(Brushes.Black, 0.8);
            _foreground = Brushes.White;
            _backgroundCornerRadius = 5;
            _padding = 5;

            // Create the text visual
            _textVisual = new CustomBillBoardTextVisual3D()
            {
                Background = _background,
                Foreground = _foreground,
                BackgroundCornerRadius = _backgroundCornerRadius,
                Padding = _padding
            };

            // Calculate and set font size
            UpdateFontSize(imageSize, scale);

            // The text stays at the origin, and the wrapper's transform does all the placing.
            _textVisual.Position = new Point3D(0, 0, 0);

            // Create visual model for transformations
            _visualModel = new ModelVisual3D();
            _visualModel.Children.Add(_textVisual);
            Children.Add(_visualModel);

            // Gives the billboard's own surface a transparent brush, so only the child text visual
            // is seen.
            Material = new DiffuseMaterial(Brushes.Transparent);
        }
        /// <summary>
        /// Calculates the appropriate font size to maintain consistent world-space height
        /// Based on the formula: FontSize = DESIRED_WORLD_HEIGHT * distance * aspectRatio
        /// </summary>
        public void UpdateFontSize(Size imageSize, double scale = 1f)
        {
            // With the aspect ratio applied below, the result reduces to 0.025 × Height × scale
            // when Width is nonzero; for 1920x1080 and scale 1 this is 960 × 0.05 × 0.5625 = 27.
            var northImageWidth = imageSize.Width / 2;

            var newFontSize = DESIRED_WORLD_HEIGHT * northImageWidth * scale * ((float) imageSize.Height / (float) imageSize.Width);
            _textVisual.FontSize = newFontSize;
        }

        public string Text
        {
            get => _textVisual.Text;
            set => _textVisual.Text = value;
        }

        /// <summary>
        /// Hides the base Position, so the value only takes effect when set through this type; it
        /// updates the base value and then the wrapper's translate transform.
        /// </summary>
        public new Point3D Position
        {
            get => base.Position;
            set
            {
                base.Position = value;
                // Skips the transform while _visualModel is still unset.
                if (_visualModel != null)
                {
                    // Having this gives us the ability to tilt the text
                    _visualModel.Transform = new TranslateTransform3D(value.X, value.Y, value.Z);
                }
            }
        }

        /// <summary>
        /// Background and Foreground hide the base members, and only the inner text visual receives
        /// the value.
        /// </summary>
        public new Brush Background
        {
            get => _background;
            set
            {
                _background = value;
                if (_textVisual != null)
                {
                    _textVisual.Background = value;
                }
            }
        }

        public new Brush Foreground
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

        #region IVisual3DTooltip Implementation
        public string TooltipText
        {
            // An explicit tooltip wins; while it is null, the tooltip shows the current Text.
            get => _tooltipText ?? Text;
            set => _tooltipText = value;
        }
        #endregion
    }
}
