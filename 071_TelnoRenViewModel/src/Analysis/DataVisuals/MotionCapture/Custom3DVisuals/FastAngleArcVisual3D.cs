using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Video;
using TelnoRen.ViewModel.Extensions;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals;

/// <summary>
/// Draws a filled triangle fan and a border for the smallest angle among Points around Center, plus
/// a billboard showing that angle in whole degrees.
/// </summary>
public sealed class FastAngleArcVisual3D : ModelVisual3D, IVisual3DTooltip
{
        /// <summary>Defines the center of the arc.</summary>
        public static readonly DependencyProperty CenterProperty =
            DependencyProperty.Register("Center", typeof(Point3D), typeof(FastAngleArcVisual3D),
                new UIPropertyMetadata(new Point3D(), (o, e) => ((FastAngleArcVisual3D)o).UpdateVisual()));
    
        /// <summary>Defines the interior brush of the arc.</summary>
        public static readonly DependencyProperty FillProperty =
            DependencyProperty.Register("Fill", typeof(Brush), typeof(FastAngleArcVisual3D),
                new UIPropertyMetadata(Brushes.White, (o, e) => ((FastAngleArcVisual3D)o).UpdateMaterial()));
    
        /// <summary>Defines the Points property.</summary>
        public static readonly DependencyProperty PointsProperty =
            DependencyProperty.Register("Points", typeof(Point3DCollection), typeof(FastAngleArcVisual3D),
                new UIPropertyMetadata(new Point3DCollection(), (o, e) => ((FastAngleArcVisual3D)o).UpdateVisual()));
    
        /// <summary>Defines the Radius property.</summary>
        public static readonly DependencyProperty RadiusProperty =
            DependencyProperty.Register("Radius", typeof(double), typeof(FastAngleArcVisual3D),
                new UIPropertyMetadata(0.0, (o, e) => ((FastAngleArcVisual3D)o).UpdateVisual()));
    
        public static readonly DependencyProperty BorderDiameterProperty =
            DependencyProperty.Register("BorderDiameter", typeof(double), typeof(FastAngleArcVisual3D),
                new UIPropertyMetadata(0.0, (o, e) => ((FastAngleArcVisual3D)o).UpdateBorderProperties()));
    
        public static readonly DependencyProperty BorderBrushProperty =
            DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(FastAngleArcVisual3D),
                new UIPropertyMetadata(Brushes.Gray, (o, e) => ((FastAngleArcVisual3D)o).UpdateBorderProperties()));

        /// <summary>
        /// 36 segments give 38 mesh positions: the centre, then 37 points along the arc, counting
        /// both ends.
        /// </summary>
        private const int AngleArcSegments = 36;
        /// <summary>
        /// Fixed world-space distance, not multiplied by visualScale, unlike the radius and border
        /// width.
        /// </summary>
        private const double TextOffsetDistance = 0.05;
        public string JointName { get; set; } = "Joint";
        
        private readonly GeometryModel3D _meshModel;
        private readonly MeshGeometry3D _meshGeometry;
        private readonly AllocationFreeLineStripVisual3D _borderVisual;
        private readonly AngleBillboardVisual3D _angleBillboard;
        private bool _isEditing;
        private readonly CameraAngleEnum _cameraAngle;
        
        private double _arcAngle;                                    
        private double _angle1;                                      
        private double _angle2;                                      
        private Point3D _arcPoint1;                                    
        private Point3D _arcPoint2;                                    
        private Vector3D _vector1;                                    
        private Vector3D _vector2;
        
        private DiffuseMaterial _cachedMaterial;
        private Brush _lastFillBrush;

        private readonly Point3DCollection _meshPositions;

        /// <summary>Gets or sets the width of the border in 3D space.</summary>
        public double BorderDiameter
        {
            get => (double) GetValue(BorderDiameterProperty);
            set => SetValue(BorderDiameterProperty, value);
        }

        public Brush BorderBrush
        {
            get => (Brush) GetValue(BorderBrushProperty);
            set => SetValue(BorderBrushProperty, value);
        }

        /// <summary>
        /// Gets or sets the center of the arc.
        /// </summary>
        /// <value>The center.</value>
        public Point3D Center
        {
            get => (Point3D) GetValue(CenterProperty);
            set => SetValue(CenterProperty, value);
        }

        /// <summary>
        /// Gets or sets the interior brush of the arc.
        /// </summary>
        /// <value>The arc brush.</value>
        public Brush Fill
        {
            get => (Brush) GetValue(FillProperty);
            set => SetValue(FillProperty, value);
        }

        /// <summary>
        /// Gets or sets the points from which to find the smallest angle.
        /// </summary>
        /// <value>The points.</value>
        public Point3DCollection Points
        {
            get => (Point3DCollection) GetValue(PointsProperty);
            set => SetValue(PointsProperty, value);
        }

        /// <summary>
        /// Gets or sets the radius.
        /// </summary>
        /// <value>The radius.</value>
        public double Radius
        {
            get => (double) GetValue(RadiusProperty);
            set => SetValue(RadiusProperty, value);
        }
        
        /// <summary>
        /// Returns formatted tooltip text showing joint name and angle measurement.
        /// </summary>
        /// <value>Formatted string like "RightElbow Angle: 90°"</value>
        public string TooltipText => $"{JointName} Angle: {(int)Math.Round(_arcAngle)}°";

        /// <summary>
        /// Editing stays on while the defaults are assigned so the property callbacks do not
        /// rebuild geometry before the mesh and children exist.
        /// </summary>
        public FastAngleArcVisual3D(float visualScale, CameraAngleEnum cameraAngle)
        {
            _isEditing = true;
            _cameraAngle = cameraAngle;
            
            // Positions are preallocated once and overwritten in place on every update, so later
            // updates never resize the collection.
            _meshPositions = new Point3DCollection(AngleArcSegments + 2);
            for (var i = 0; i < AngleArcSegments + 2; i++)
                _meshPositions.Add(new Point3D());
            
            // Fan triangles (0, i, i+1) for i = 1..36 join the centre at index 0 to each
            // consecutive pair of arc points; the index list never changes, so it is frozen.
            var triangleIndices = new Int32Collection(AngleArcSegments * 3);
            for (var i = 1; i <= AngleArcSegments; i++)
            {
                triangleIndices.Add(0);
                triangleIndices.Add(i);
                triangleIndices.Add(i + 1);
            }
            triangleIndices.Freeze();

            _meshGeometry = new MeshGeometry3D
            {
                Positions = _meshPositions,
                TriangleIndices = triangleIndices
            };
            
            _meshModel = new GeometryModel3D
            {
                Geometry = _meshGeometry
            };
            
            _borderVisual = new AllocationFreeLineStripVisual3D();
            _angleBillboard = new AngleBillboardVisual3D();
            
            // Fill and border start as the same skeleton colour, with the fill at half opacity so
            // the border stands out against it.
            var borderBrush = new SolidColorBrush(SkeletonUtil.SkeletonColor.Adapt());
            var fillBrush = new SolidColorBrush(SkeletonUtil.SkeletonColor.Adapt()) { Opacity = 0.5 };

            Fill = fillBrush;
            BorderBrush = borderBrush;
            BorderDiameter = 0.007 * visualScale;
            Points = [];
            Radius = 0.07 * visualScale;
            
            // Called explicitly because the Border property callbacks may not fire when an
            // assigned value equals the registered default.
            UpdateBorderProperties();

            var group = new Model3DGroup();
            group.Children.Add(_meshModel);
            Content = group;
            
            Children.Add(_borderVisual);
            Children.Add(_angleBillboard);
            
            _isEditing = false;
            // UpdateMaterial runs after the mesh model exists, because the Fill callback fired
            // during construction also reaches it.
            UpdateMaterial();
            UpdateVisual();
        }
        
        /// <summary>
        /// Begins editing mode to safely modify multiple properties without triggering expensive visual updates.
        /// </summary>
        public void StartEdit() => _isEditing = true;

        /// <summary>
        /// Ends editing mode and triggers a single visual update to apply all property changes made during editing.
        /// </summary>
        public void EndEdit()
        {
            _isEditing = false;
            UpdateVisual();
        }

        /// <summary>
        /// Update the font size in the images angle measurement billboard.
        /// </summary>
        public void UpdateFontSize(MelraLin.Utils.Types.Size imageSize, double scale = 0.75) => _angleBillboard?.UpdateFontSize(imageSize, scale);
        
        /// <summary> Update the font size in the images angle measurement billboard. </summary>
        public void UpdateFontSize(float visualScale, double scale = 0.75) => _angleBillboard?.UpdateFontSize(visualScale, scale);
        
        /// <summary>
        /// Both values are set inside an edit block so the arc is rebuilt once rather than once for
        /// each property.
        /// </summary>
        public void UpdateVisualScale(float visualScale)
        {
            StartEdit();
            BorderDiameter = 0.007 * visualScale;
            Radius = 0.07 * visualScale;
            EndEdit();
        }

        /// <summary>
        /// Main visual update method that calculates angle geometry and updates all visual components.
        /// </summary>
        private void UpdateVisual()
        {
            if (_isEditing)
                return;
            
            // With fewer than two points no angle exists, so the mesh, border and label are all
            // hidden.
            if (Points.Count < 2)
            {
                _angleBillboard.IsRendering = false;
                _meshModel.Geometry = null;
                _borderVisual.Clear();
                return;
            }
            
            CalculateAngleProperties();
            UpdateGeometry();
            UpdateBillboard();
        }
        
        /// <summary>
        /// Update all geometry components for the angle visualization.
        /// </summary>
        private void UpdateGeometry()
        {
            // A zero angle, as with two collinear points on the same side, leaves the previous
            // geometry in place and only hides the label.
            if (_arcAngle <= 0)
                return;
            
            _meshModel.Geometry = _meshGeometry;
            UpdateInnerMesh();
            UpdateBorderGeometry();
        }

        /// <summary>
        /// Update the mesh geometry as a triangle fan from the center along the arc.
        /// </summary>
        private void UpdateInnerMesh()
        {
            _meshPositions[0] = Center;
            
            // Writes 37 arc points into slots 1..37, evenly spaced from _angle1 to _angle2.
            for (var i = 0; i <= AngleArcSegments; i++)
            {
                var t = (double)i / AngleArcSegments;
                var angle = _angle1 + (_angle2 - _angle1) * t;
                _meshPositions[i + 1] = GetArcPoint(Center, Radius, angle);
            }
        }

        /// <summary>
        /// Updates the border line segments along the arc.
        /// </summary>
        private void UpdateBorderGeometry()
        {
            _borderVisual.EnsureCapacity(AngleArcSegments);
            
            // Determine the plane normal based on camera angle
            var planeNormal = GetPlaneNormal();
            
            // update the polygon border
            for (var i = 0; i < AngleArcSegments; i++)
            {
                // Segment i runs from fraction i/36 to (i+1)/36 of the sweep, so the 36 segments
                // join end to end along the arc.
                var t1 = (_angle1 + (_angle2 - _angle1) * i / AngleArcSegments);
                var p1 = GetArcPoint(Center, Radius, t1);
                
                var t2 = (_angle1 + (_angle2 - _angle1) * (i + 1) / AngleArcSegments);
                var p2 = GetArcPoint(Center, Radius, t2);

                _borderVisual.SetSegmentInPlane(i, p1, p2, planeNormal);
            }
        }
        
        private Vector3D GetPlaneNormal()
        {
            return _cameraAngle switch
            {
                CameraAngleEnum.DownTheLine => new Vector3D(-1, 0, 0),  // Y-Z plane
                CameraAngleEnum.FaceOn => new Vector3D(0, 0, 1),      // X-Y plane
                CameraAngleEnum.TopDown => new Vector3D(0, -1, 0),      // X-Z plane
                _ => new Vector3D(0, 0, 1)  // Default to X-Y plane
            };
        }

        /// <summary>
        /// Calculates a 3D point on the arc circle at the specified angle from the center point.
        /// </summary>
        /// <param name="center">Center point of the arc in 3D space.</param>
        /// <param name="radius">Radius of the arc circle.</param>
        /// <param name="angle">Angle in radians from the positive X-axis (before camera adjustment).</param>
        /// <returns>A 3D point on the arc circle, adjusted for the current camera angle.</returns>
        private Point3D GetArcPoint(Point3D center, double radius, double angle)
        {
            var x = radius * Math.Cos(angle);
            var y = radius * Math.Sin(angle);
            // The arc is built in a local XY plane and then rotated into the camera's viewing
            // plane before being moved to the centre.
            var p = DataVisualUtils.AdjustForCameraAngle(_cameraAngle, x, y, 0).ToPoint3D();
            p.Offset(center.X, center.Y, center.Z);
            return p;
        }

        /// <summary>
        /// Updates the fill material used for rendering the inner arc mesh.
        /// </summary>
        private void UpdateMaterial()
        {
            // A new material is made only when the Fill brush instance changes, so repeated calls
            // keep the same material object.
            if (_cachedMaterial == null || _lastFillBrush != Fill)
            {
                _cachedMaterial = new DiffuseMaterial(Fill);
                _lastFillBrush = Fill;
            }
            
            _meshModel.Material = _cachedMaterial;
            // The back material is also set so the flat fan stays visible when viewed from behind.
            _meshModel.BackMaterial = _cachedMaterial;
        }

        /// <summary>
        /// Updates the border line thickness and color properties of the AllocationFreeLineStripVisual3D.
        /// </summary>
        private void UpdateBorderProperties()
        {
            _borderVisual.Thickness = BorderDiameter;
            // Only a SolidColorBrush carries a colour; any other brush, or none, gives a gray
            // border.
            _borderVisual.Color = (BorderBrush as SolidColorBrush)?.Color ?? Colors.Gray;
        }

        /// <summary>
        /// Updates billboard text content, position, and styling based on the current angle measurement.
        /// </summary>
        private void UpdateBillboard()
        {
            if (_arcAngle <= 0)
            {
                _angleBillboard.IsRendering = false;
                return;
            }
            
            // The label sits opposite the bisector of the two arms, outside the arc. If the arms
            // point in opposite directions the average is zero and normalising it gives NaN.
            var vectorAverage = (_vector1 + _vector2) / 2;
            vectorAverage.Normalize();
            var offsetDirection = -vectorAverage;

            var textPosition = Center + offsetDirection * TextOffsetDistance;
            
            _angleBillboard.IsRendering = true;
            _angleBillboard.Position = textPosition;
            _angleBillboard.Value = (int)Math.Round(_arcAngle);
        }

        /// <summary>
        /// Calculates geometric properties by selecting the two points that form the smallest angle.
        /// </summary>
        private void CalculateAngleProperties()
        {
            var minAngle = double.MaxValue;
            var point1 = new Point3D();
            var point2 = new Point3D();
            
            // Find the two points with the smallest angle
            for (var i = 0; i < Points.Count - 1; i++)
            {
                for (var j = i + 1; j < Points.Count; j++)
                {
                    // Compares every pair of points, n·(n-1)/2 angle calculations; the first pair
                    // reaching the minimum wins when angles tie.
                    var angle = CalculateAngle(Points[i], Points[j]);
                    if (angle < minAngle)
                    {
                        minAngle = angle;
                        point1 = Points[i];
                        point2 = Points[j];
                    }
                }
            }
            
            // With exactly two points, the loop yields their angle, so _arcAngle is never left at
            // double.MaxValue.
            _arcAngle = minAngle;
            _arcPoint1 = point1;
            _arcPoint2 = point2;
            _vector1 = _arcPoint1 - Center;
            _vector2 = _arcPoint2 - Center;
            
            // ensure the arc spans the smaller angle between the two vectors
            var adjustedVector1 = DataVisualUtils.AdjustForCameraAngle(_cameraAngle, _vector1.X, _vector1.Y, _vector1.Z);
            var adjustedVector2 = DataVisualUtils.AdjustForCameraAngle(_cameraAngle, _vector2.X, _vector2.Y, _vector2.Z);
            
            // Arm angles are measured in the camera plane; the 3D angle in _arcAngle can differ
            // from this projected sweep when the arms leave that plane.
            _angle1 = Math.Atan2(adjustedVector1.Y, adjustedVector1.X);
            _angle2 = Math.Atan2(adjustedVector2.Y, adjustedVector2.X);
            // Adding 2π makes _angle2 ≥ _angle1, so the sweep runs counter-clockwise.
            if (_angle2 < _angle1) 
                _angle2 += Math.PI * 2;
            
            var angleDifference = _angle2 - _angle1;
            // A sweep over π is swapped to go the other way: from -170° and 170°, the 340° sweep
            // becomes 170° to 190°, which is 20°.
            if (angleDifference > Math.PI)
            {
                _angle1 = _angle2;
                _angle2 = _angle1 + (Math.PI * 2 - angleDifference);
            }
        }
        
        /// <summary>
        /// Calculates the angle between two points relative to the center point using dot product.
        /// </summary>
        /// <param name="point1">First point in 3D space.</param>
        /// <param name="point2">Second point in 3D space.</param>
        /// <returns>Angle in degrees between the two vectors from center.</returns>
        private double CalculateAngle(Point3D point1, Point3D point2)
        {
            var vector1 = point1 - Center;
            var vector2 = point2 - Center;
            
            // A point equal to Center gives a zero vector that normalises to NaN, and that pair's
            // NaN angle never counts as a new minimum.
            vector1.Normalize();
            vector2.Normalize();

            var dotProduct = Vector3D.DotProduct(vector1, vector2);
            // Clamping keeps rounding error from pushing the dot product past ±1, where Acos would
            // return NaN.
            return Math.Acos(Math.Clamp(dotProduct, -1.0, 1.0)) * (180.0 / Math.PI);
        }
    }
