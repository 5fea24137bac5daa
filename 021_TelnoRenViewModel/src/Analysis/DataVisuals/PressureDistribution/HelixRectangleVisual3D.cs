using HelixToolkit.Wpf;
using MelraLin.WPF.Helpers;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.PressureDistribution
{
    /// <summary>
    /// A 3D visual representing a perfectly aligned rectangle using HelixToolkit's LinesVisual3D.
    /// Provides optimal rendering performance for outline rectangles.
    /// </summary>
    public sealed class HelixRectangleVisual3D : LinesVisual3D
    {
        // Default color
        private static readonly System.Windows.Media.Color DefaultColor = System.Windows.Media.Colors.White;

        /// <summary>
        /// Dependency property for the rectangle position (house position).
        /// </summary>
        public static readonly DependencyProperty PositionProperty =
            For<HelixRectangleVisual3D>.Register(
                v => v.Position, new Point3D(0, 0, 0),
                (v, args) => OnGeometryChanged(v));

        /// <summary>
        /// Dependency property for the rectangle size.
        /// </summary>
        public static readonly DependencyProperty SizeProperty =
            For<HelixRectangleVisual3D>.Register(
                v => v.Size, new Size(0.01, 0.01),
                (v, args) => OnGeometryChanged(v));

        /// <summary>
        /// Dependency property for line thickness (renamed from Thickness to avoid conflicts).
        /// </summary>
        public static readonly DependencyProperty LineThicknessProperty =
            For<HelixRectangleVisual3D>.Register(
                v => v.LineThickness, 0.01,
                OnLineThicknessChanged);

        /// <summary>
        /// Dependency property for line color.
        /// </summary>
        public static readonly DependencyProperty LineColorProperty =
            For<HelixRectangleVisual3D>.Register(
                v => v.LineColor, DefaultColor,
                OnLineColorChanged);

        /// <summary>
        /// Dependency property for the width direction vector (perpendicular to target line).
        /// </summary>
        public static readonly DependencyProperty WidthDirectionProperty =
            For<HelixRectangleVisual3D>.Register(
                v => v.WidthDirection, new Vector3D(1, 0, 0),
                (v, args) => OnGeometryChanged(v));

        /// <summary>
        /// Dependency property for the height direction vector (up direction).
        /// </summary>
        public static readonly DependencyProperty HeightDirectionProperty =
            For<HelixRectangleVisual3D>.Register(
                v => v.HeightDirection, new Vector3D(0, 1, 0),
                (v, args) => OnGeometryChanged(v));

        /// <summary>
        /// Gets or sets the position of the rectangle (house).
        /// </summary>
        public Point3D Position
        {
            // Position is the corner the rectangle grows from: along WidthDirection and against
            // HeightDirection.
            get => (Point3D)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        /// <summary>
        /// Gets or sets the size
        /// </summary>
        public Size Size
        {
            // Width scales WidthDirection and Height scales HeightDirection; directions are not
            // normalised, so their lengths multiply the size.
            get => (Size)GetValue(SizeProperty);
            set => SetValue(SizeProperty, value);
        }

        /// <summary>
        /// Gets or sets the thickness of the rectangle lines.
        /// </summary>
        public double LineThickness
        {
            get => (double)GetValue(LineThicknessProperty);
            set => SetValue(LineThicknessProperty, value);
        }

        /// <summary>
        /// Gets or sets the color of the rectangle lines.
        /// </summary>
        public System.Windows.Media.Color LineColor
        {
            get => (System.Windows.Media.Color)GetValue(LineColorProperty);
            set => SetValue(LineColorProperty, value);
        }

        /// <summary>
        /// Gets or sets the width direction vector (perpendicular to target line, parallel to ground).
        /// </summary>
        public Vector3D WidthDirection
        {
            get => (Vector3D)GetValue(WidthDirectionProperty);
            set => SetValue(WidthDirectionProperty, value);
        }

        /// <summary>
        /// Gets or sets the height direction vector (up direction, parallel to ground).
        /// </summary>
        public Vector3D HeightDirection
        {
            // Changing any of Position, Size or the two directions rebuilds all eight line points.
            get => (Vector3D)GetValue(HeightDirectionProperty);
            set => SetValue(HeightDirectionProperty, value);
        }

        // Reusable material instance to avoid repeated allocations
        private readonly DiffuseMaterial _material = new DiffuseMaterial(new SolidColorBrush(DefaultColor));

        /// <summary>
        /// Initializes a new instance of the <see cref="HelixRectangleVisual3D"/> class.
        /// </summary>
        public HelixRectangleVisual3D()
        {
            // Set up the material
            Model.Material = _material;

            // Create initial rectangle outline - optimized for perfect alignment
            CreateRectangleOutline();
        }

        private void CreateRectangleOutline()
        {
            UpdateLineGeometry();
        }

        private static void OnGeometryChanged(DependencyObject d)
        {
            if (d is HelixRectangleVisual3D visual)
                visual.UpdateLineGeometry();
        }

        /// <summary>
        /// Updates line geometry with theoretical 2D directional vectors for perfect alignment
        /// </summary>
        private void UpdateLineGeometry()
        {
            var points = new Point3DCollection();

            // Calculate 4 corners using theoretical 2D directional vectors
            var horizontalVector = this.WidthDirection * this.Size.Width;  // House width vector along target line
            var verticalVector = this.HeightDirection * this.Size.Height;   // House height vector up from ground

            // Four corners of the house rectangle using theoretical directional vectors
            var bottomLeft = this.Position;                                 // House position (bottom-left)
            var bottomRight = this.Position + horizontalVector;            // Along width direction
            // Height is subtracted, so the rectangle extends opposite to HeightDirection, e.g.
            // Position (0,0,0), direction (0,1,0), height 2 puts the top corners at y = -2.
            var topRight = this.Position + horizontalVector - verticalVector; // Up height direction
            var topLeft = this.Position - verticalVector;                  // Up height direction

            // Four edges forming perfect house rectangle using theoretical directional vectors
            points.Add(bottomLeft);  // Bottom edge
            points.Add(bottomRight);

            points.Add(bottomRight); // Right edge
            points.Add(topRight);

            points.Add(topRight);     // Top edge
            points.Add(topLeft);

            points.Add(topLeft);   // Left edge
            points.Add(bottomLeft);

            // Assign the complete rectangle outline as a single geometry
            this.Points = points;
        }

        private static void OnLineColorChanged(HelixRectangleVisual3D visual,
            DependencyPropertyChangedEventArgs<System.Windows.Media.Color> args)
        {
            // Same colour skips allocating a brush.
            if (args.OldValue == args.NewValue)
            {
                return;
            }

            // Update the reusable material instead of creating new ones
            var newBrush = new SolidColorBrush(args.NewValue);
            // A frozen brush cannot be changed later; a new one is created for each colour change.
            newBrush.Freeze(); // Freeze for performance
            visual._material.Brush = newBrush;
        }

        private static void OnLineThicknessChanged(HelixRectangleVisual3D visual,
            DependencyPropertyChangedEventArgs<double> args)
        {
            // Changes below 0.0001 are ignored to avoid needless geometry updates.
            if (Math.Abs(args.OldValue - args.NewValue) < 0.0001)
            {
                return;
            }

            // Update the LinesVisual3D Thickness property (not our custom LineThickness)
            visual.Thickness = args.NewValue;
        }
    }
}
