/*
 * Draws a filled, outlined pie-slice arc that marks the smallest angle at a joint in a 3D
 * motion-capture scene, with a billboard label showing that angle in whole degrees. Points are
 * compared pairwise around Center, and the pair with the smallest angle gives the two arms of the
 * arc. The fill is a shared unit-radius fan mesh, cached per half-degree sweep and placed by a
 * scale, two rotations and a translation. The border is rebuilt in world coordinates on each
 * update. Property-change callbacks trigger the updates, and StartEdit/EndEdit batch several
 * changes into one rebuild at EndEdit.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Video;
using TelnoRen.ViewModel.Extensions;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals;

/// <summary>
/// Tooltip support comes from TooltipText, which reports the last computed arc angle.
/// </summary>
public sealed class FastAngleArcVisual3D : ModelVisual3D, IVisual3DTooltip
{
    // Configuration
    const int AngleArcSegments = 36;
    /// <summary>
    /// Arc sweeps are snapped to multiples of this step to form cache keys. Because keys are
    /// clamped to 1..720, at most 720 meshes and 720 border lists are ever built.
    /// </summary>
    const double AngleDiscretization = 0.5; // Geometry precision in degrees 
    /// <summary>
    /// Fixed scene-unit distance from Center to the label; neither Radius nor visualScale scales
    /// it.
    /// </summary>
    const double TextOffsetDistance = 0.05; // Distance from center to text
    
    public static readonly DependencyProperty BorderBrushProperty =
        DependencyProperty.Register(nameof(BorderBrush), typeof(Brush), typeof(FastAngleArcVisual3D),
            new UIPropertyMetadata(Brushes.Gray, (o, _) => ((FastAngleArcVisual3D)o).UpdateBorderProperties()));

    public static readonly DependencyProperty BorderDiameterProperty =
        DependencyProperty.Register(nameof(BorderDiameter), typeof(double), typeof(FastAngleArcVisual3D),
            new UIPropertyMetadata(0.0, (o, _) => ((FastAngleArcVisual3D)o).UpdateBorderProperties()));

    public static readonly DependencyProperty CenterProperty =
        DependencyProperty.Register(nameof(Center), typeof(Point3D), typeof(FastAngleArcVisual3D),
            new UIPropertyMetadata(new Point3D(), (o, _) => ((FastAngleArcVisual3D)o).UpdatePosition()));

    public static readonly DependencyProperty FillProperty =
        DependencyProperty.Register(nameof(Fill), typeof(Brush), typeof(FastAngleArcVisual3D),
            new UIPropertyMetadata(Brushes.White, (o, _) => ((FastAngleArcVisual3D)o).UpdateMaterial()));

    public static readonly DependencyProperty PointsProperty =
        DependencyProperty.Register(nameof(Points), typeof(Point3DCollection), typeof(FastAngleArcVisual3D),
            new UIPropertyMetadata(new Point3DCollection(), (o, _) => ((FastAngleArcVisual3D)o).UpdateVisual()));

    public static readonly DependencyProperty RadiusProperty =
        DependencyProperty.Register(nameof(Radius), typeof(double), typeof(FastAngleArcVisual3D),
            new UIPropertyMetadata(0.0, (o, _) => ((FastAngleArcVisual3D)o).UpdateScale()));

    /// <summary>
    /// Static caches, so every instance with the same snapped sweep shares one frozen object.
    /// </summary>
    private static readonly Dictionary<int, MeshGeometry3D> _arcMeshCache = new();
    private static readonly Dictionary<int, Point3DCollection> _arcBorderCache = new();
    /// <summary>
    /// A single lock guards both caches, because lookup and insert must happen together.
    /// </summary>
    private static readonly object _cacheLock = new object();
    
    // Transform components
    private readonly ScaleTransform3D _scaleTransform;
    private readonly RotateTransform3D _cameraRotateTransform;
    private readonly RotateTransform3D _startAngleRotateTransform;
    private readonly TranslateTransform3D _translateTransform;
    private readonly GeometryModel3D _meshModel;
    private readonly LinesVisual3D _borderVisual;

    private readonly AngleBillboardVisual3D _angleBillboard;

    /// <summary>
    /// While true, UpdateVisual, UpdateTransforms, UpdatePosition and UpdateScale return at once,
    /// so a batch of property sets causes no partial rebuilds.
    /// </summary>
    private bool _isEditing;
    private readonly CameraAngleEnum _cameraAngle;

    // Cached calculations
    private double _arcAngle;
    /// <summary>
    /// Angles are in radians, measured in the camera-adjusted plane. After
    /// CalculateAngleProperties, _angle2 is at least _angle1 and the span is at most π.
    /// </summary>
    private double _angle1, _angle2;
    private Point3D _arcPoint1, _arcPoint2;
    private Vector3D _vector1, _vector2;
    
    /// <summary>
    /// Reused until Fill changes, so repeated UpdateMaterial calls do not allocate a new material.
    /// </summary>
    private DiffuseMaterial _cachedMaterial;
    private Brush _lastFillBrush;

    private static MeshGeometry3D GetCachedArcMesh(double angleDegrees)
    {
        // For example, 47.3° gives 94.6, which rounds to key 95, so a 47.5° mesh is used. Anything
        // below 0.25° still maps to key 1, which is 0.5°.
        int key = (int)Math.Round(angleDegrees / AngleDiscretization);
        key = Math.Clamp(key, 1, 720);
        lock (_cacheLock)
        {
            if (!_arcMeshCache.TryGetValue(key, out var cachedMesh))
            {
                // Build at unit radius (1.0) then scale via ScaleTransform3D
                double normalizedAngle = key * AngleDiscretization;
                cachedMesh = BuildUnitArcMesh(normalizedAngle);
                // A frozen mesh is immutable and can be shared by many visuals and across threads.
                cachedMesh.Freeze();
                _arcMeshCache[key] = cachedMesh;
            }
            return cachedMesh;
        }
    }

    /// <summary>
    /// This uses the same keying and clamping as GetCachedArcMesh, but it caches a unit-radius
    /// border.
    /// </summary>
    private static Point3DCollection GetCachedBorderPoints(double angleDegrees)
    {
        int key = (int)Math.Round(angleDegrees / AngleDiscretization);
        key = Math.Clamp(key, 1, 720);
        lock (_cacheLock)
        {
            if (!_arcBorderCache.TryGetValue(key, out var cachedPoints))
            {
                double normalizedAngle = key * AngleDiscretization;
                cachedPoints = BuildUnitArcBorder(normalizedAngle);
                cachedPoints.Freeze();
                _arcBorderCache[key] = cachedPoints;
            }
            return cachedPoints;
        }
    }

    private static MeshGeometry3D BuildUnitArcMesh(double angleDegrees)
    {
        // Vertex 0 is the fan centre; the rim vertices follow it.
        var positions = new List<Point3D> { new(0, 0, 0) };
        var indices = new List<int>();
        double angleRad = angleDegrees * Math.PI / 180.0;
        // The loop runs inclusively, giving AngleArcSegments + 1 = 37 rim points from 0 up to the
        // full sweep, all starting on the +X axis.
        for (int i = 0; i <= AngleArcSegments; i++)
        {
            double t = i / (double)AngleArcSegments;
            double currentAngle = angleRad * t;
            double x = Math.Cos(currentAngle);
            double y = Math.Sin(currentAngle);
            positions.Add(new Point3D(x, y, 0));
        }
        // Each triangle joins the centre to two neighbouring rim points. With 38 positions, i runs
        // from 1 to 36, giving 36 triangles.
        for (int i = 1; i < positions.Count - 1; i++)
        {
            indices.Add(0);
            indices.Add(i);
            indices.Add(i + 1);
        }
        return new MeshGeometry3D
        {
            Positions = new Point3DCollection(positions),
            TriangleIndices = new Int32Collection(indices)
        };
    }

    private static Point3DCollection BuildUnitArcBorder(double angleDegrees)
    {
        var points = new List<Point3D>();
        double angleRad = angleDegrees * Math.PI / 180.0;
        // Each segment adds its start and end point as a separate pair, which gives 72 points for
        // 36 segments.
        for (int i = 0; i < AngleArcSegments; i++)
        {
            double s = angleRad * i / AngleArcSegments;
            double e = angleRad * (i + 1) / AngleArcSegments;
            points.Add(new Point3D(Math.Cos(s), Math.Sin(s), 0));
            points.Add(new Point3D(Math.Cos(e), Math.Sin(e), 0));
        }
        return new Point3DCollection(points);
    }

    public Brush BorderBrush
    {
        get => (Brush)GetValue(BorderBrushProperty);
        set => SetValue(BorderBrushProperty, value);
    }

    public double BorderDiameter
    {
        get => (double)GetValue(BorderDiameterProperty);
        set => SetValue(BorderDiameterProperty, value);
    }

    public Point3D Center
    {
        get => (Point3D)GetValue(CenterProperty);
        set => SetValue(CenterProperty, value);
    }

    public Brush Fill
    {
        get => (Brush)GetValue(FillProperty);
        set => SetValue(FillProperty, value);
    }

    public Point3DCollection Points
    {
        get => (Point3DCollection)GetValue(PointsProperty);
        set => SetValue(PointsProperty, value);
    }

    public double Radius
    {
        get => (double)GetValue(RadiusProperty);
        set => SetValue(RadiusProperty, value);
    }

    public string JointName { get; set; } = "Joint";

    /// <summary>
    /// The transforms and models are created before any property is set, because the Fill and
    /// BorderBrush callbacks write to _meshModel and _borderVisual immediately.
    /// </summary>
    public FastAngleArcVisual3D(float visualScale, CameraAngleEnum cameraAngle) 
    {
        // This suppresses the geometry callbacks triggered by the property sets below; Points = []
        // would otherwise run UpdateVisual before the content is attached.
        _isEditing = true;
        _cameraAngle = cameraAngle;

        // Initialize transforms
        _scaleTransform = new ScaleTransform3D();
        _startAngleRotateTransform = new RotateTransform3D();
        _cameraRotateTransform = new RotateTransform3D();
        _translateTransform = new TranslateTransform3D();

        // Combined transform group
        var transformGroup = new Transform3DGroup
        {
            Children =
            {
                _scaleTransform,
                _startAngleRotateTransform,
                _cameraRotateTransform,
                _translateTransform
            }
        };

        // Mesh model
        _meshModel = new GeometryModel3D
        {
            Transform = transformGroup
        };

        // Border
        _borderVisual = new LinesVisual3D();

        // Angle billboard (handles text independently)
        _angleBillboard = new AngleBillboardVisual3D();

        // Fill is the same colour at half opacity, and the border uses the opaque brush.
        var uniqueBrush = new SolidColorBrush(SkeletonUtil.SkeletonColor.Adapt());
        Fill = BrushHelper.ChangeOpacity(uniqueBrush, 0.5);
        BorderBrush = uniqueBrush;
        BorderDiameter = 0.007 * visualScale;
        Points = [];
        Radius = 0.07 * visualScale;
        
        // Called explicitly because a dependency-property callback fires only when the value
        // differs from its default. For example, BorderDiameter stays 0 when visualScale is 0, so
        // its callback would not run.
        UpdateBorderProperties();
        
        // Add all visuals
        var content = new Model3DGroup
        {
            Children = { _borderVisual.Content, _meshModel }
        };
        // The border's content sits outside _meshModel's transform group, which is why
        // UpdateBorderGeometry computes its points in world coordinates.
        Content = content;
        Children.Add(_angleBillboard);

        _isEditing = false;
        
        // Initial updates
        UpdateMaterial();
        // This runs after _isEditing is cleared, so the initial empty Points takes the
        // early-return branch and hides the label.
        UpdateVisual();
    }
    
    /// <summary>
    /// The angle is rounded, so 47.6° shows as 48°. It reads 0° until an update has found a pair of
    /// points.
    /// </summary>
    public string TooltipText => $"{JointName} Angle: {(int)Math.Round(_arcAngle)}°";
    
    public void StartEdit()
    {
        _isEditing = true;
    }

    public void EndEdit()
    {
        _isEditing = false;
        UpdateVisual();
    }

    public void UpdateFontSize(MelraLin.Utils.Types.Size imageSize, double scale = 0.75)
    {
        _angleBillboard?.UpdateFontSize(imageSize, scale);
    }
    
    /// <summary>
    /// Updates font size using visual scale factor
    /// </summary>
    public void UpdateFontSize(float visualScale, double scale = 0.75)
    {
        _angleBillboard?.UpdateFontSize(visualScale, scale);
    }
    
    /// <summary>
    /// Applies a new visual scale to the border and radius
    /// </summary>
    public void UpdateVisualScale(float visualScale)
    {
        // Both setters fire callbacks; the gate makes EndEdit's UpdateVisual the single rebuild,
        // which also reapplies the scale.
        StartEdit();
        BorderDiameter = 0.007 * visualScale;
        Radius = 0.07 * visualScale;
        EndEdit();
    }

    private void UpdateVisual()
    {
        // Only EndEdit clears the flag and reruns this method, so any change made while editing is
        // applied then.
        if (_isEditing) return; // Skip updates while editing
        
        // Handle case with insufficient points
        if (Points.Count < 2)
        {
            // With fewer than two points there is no angle, so the mesh, the border and the label
            // are all cleared.
            _angleBillboard.IsRendering = false;
            _meshModel.Geometry = null;
            (_borderVisual as ScreenSpaceVisual3D).Points = [];
            return;
        }
        
        // The order matters: geometry, transforms and billboard all read _arcAngle, _angle1,
        // _angle2 and the arm vectors that this call sets.
        CalculateAngleProperties();
        UpdateGeometry();
        UpdateTransforms();
        UpdateBillboard();
    }

    private void UpdateGeometry()
    {
        // A zero sweep, for example two collinear points on the same side, leaves the previous
        // geometry in place.
        if (_arcAngle <= 0) return;
        
        _meshModel.Geometry = GetCachedArcMesh(_arcAngle);
        UpdateBorderGeometry();
    }

    private void UpdateBorderGeometry()
    {
        var points = new Point3DCollection();
        
        // Add curved line segments
        for (int i = 0; i < AngleArcSegments; i++)
        {
            // This interpolates linearly from _angle1 to _angle2, so the border follows the same
            // short way round as the mesh.
            double currentAngle = _angle1 + (_angle2 - _angle1) * i / AngleArcSegments;
            Point3D startPoint = GetArcPoint(Center, Radius, currentAngle);
            
            double nextAngle = _angle1 + (_angle2 - _angle1) * (i + 1) / AngleArcSegments;
            Point3D endPoint = GetArcPoint(Center, Radius, nextAngle);
            
            points.Add(startPoint);
            points.Add(endPoint);
        }
        
        (_borderVisual as ScreenSpaceVisual3D).Points = points;
    }

    private Point3D GetArcPoint(Point3D center, double radius, double angle)
    {
        double x = radius * Math.Cos(angle);
        double y = radius * Math.Sin(angle);
        // The x/y point in the arc plane is mapped into the camera's orientation, then shifted to
        // Center.
        Point3D adjustedPoint = DataVisualUtils.AdjustForCameraAngle(_cameraAngle, x, y, 0).ToPoint3D();
        adjustedPoint.Offset(center.X, center.Y, center.Z);
        return adjustedPoint;
    }
    
    private void UpdateTransforms()
    {
        if (_isEditing) return; // Skip updates while editing
        
        // A uniform scale by Radius turns the unit mesh into the actual radius.
        _scaleTransform.ScaleX = Radius;
        _scaleTransform.ScaleY = Radius;
        _scaleTransform.ScaleZ = Radius;

        // AxisAngleRotation3D takes degrees, so the start angle in radians is converted here. This
        // rotates the mesh's +X start edge onto the first arm.
        var angleRad = _angle1 * 180 / Math.PI;
        var axisAngle1 = new AxisAngleRotation3D(new Vector3D(0, 0, 1), angleRad);
        _startAngleRotateTransform.Rotation = axisAngle1;

        // Applied after the start-angle rotation, this turns the XY-plane arc to face the
        // configured camera.
        var (axis, rotationAngle) = DataVisualUtils.GetCameraFacingRotation(_cameraAngle);
        var axisAngle2 = new AxisAngleRotation3D(axis.ToVector3D(), rotationAngle);
        _cameraRotateTransform.Rotation = axisAngle2;

        _translateTransform.OffsetX = Center.X;
        _translateTransform.OffsetY = Center.Y;
        _translateTransform.OffsetZ = Center.Z;
    }

    private void UpdatePosition()
    {
        if (_isEditing) return; // Skip updates while editing
        
        // Center also changes the arm vectors and angles, so a full UpdateVisual follows the
        // translation update.
        _translateTransform.OffsetX = Center.X;
        _translateTransform.OffsetY = Center.Y;
        _translateTransform.OffsetZ = Center.Z;
        UpdateVisual();
    }

    private void UpdateScale()
    {
        if (_isEditing) return; // Skip updates while editing
        
        _scaleTransform.ScaleX = Radius;
        _scaleTransform.ScaleY = Radius;
        _scaleTransform.ScaleZ = Radius;
    }

    private void UpdateMaterial()
    {
        // Brushes are compared by reference, so a new brush with the same colour still creates a
        // new material.
        if (_cachedMaterial == null || _lastFillBrush != Fill)
        {
            _cachedMaterial = new DiffuseMaterial(Fill);
            _lastFillBrush = Fill;
        }
        
        _meshModel.Material = _cachedMaterial;
        // The back face uses the same material, so the slice is visible from either side.
        _meshModel.BackMaterial = _cachedMaterial;
    }
    
    private void UpdateBorderProperties()
    {
        _borderVisual.Thickness = BorderDiameter;
        // Only a SolidColorBrush carries a single colour; any other brush type falls back to gray.
        _borderVisual.Color = (BorderBrush as SolidColorBrush)?.Color ?? Colors.Gray;
    }

    private void UpdateBillboard()
    {
        if (_arcAngle <= 0)
        {
            _angleBillboard.IsRendering = false;
            return;
        }
        
        // Position text at curve midpoint with proper offset
        var midVector = (_vector1 + _vector2) / 2;
        midVector.Normalize();
        
        // Position billboard outside the curve
        var textDirection = -midVector;
        var textPosition = Center + (textDirection * TextOffsetDistance);
            
        _angleBillboard.IsRendering = true;
        _angleBillboard.Position = textPosition;
        _angleBillboard.Value = (int)Math.Round(_arcAngle);
    }

    private void CalculateAngleProperties()
    {
        // All pairs are checked, O(n²). Because the comparison is strict, the first pair found
        // wins a tie.
        double shortestAngle = double.MaxValue;
        Point3D point1 = default;
        Point3D point2 = default;
        
        for (int i = 0; i < Points.Count - 1; i++)
        {
            for (int j = i + 1; j < Points.Count; j++)
            {
                var angle = CalculateAngle(Points[i], Points[j]);
                if (angle < shortestAngle)
                {
                    shortestAngle = angle;
                    point1 = Points[i];
                    point2 = Points[j];
                }
            }
        }

        _arcAngle = shortestAngle;
        _arcPoint1 = point1;
        _arcPoint2 = point2;
        
        // The arm vectors come from the raw 3D points, while the start and end angles below use
        // their camera-adjusted form.
        _vector1 = _arcPoint1 - Center;
        _vector2 = _arcPoint2 - Center;

        var adjustedVector1 = DataVisualUtils.AdjustForCameraAngle(_cameraAngle, _vector1.X, _vector1.Y, _vector1.Z);
        var adjustedVector2 = DataVisualUtils.AdjustForCameraAngle(_cameraAngle, _vector2.X, _vector2.Y, _vector2.Z);
        
        // Atan2 returns values in (-π, π], measured in the camera-adjusted XY plane.
        _angle1 = Math.Atan2(adjustedVector1.Y, adjustedVector1.X);
        _angle2 = Math.Atan2(adjustedVector2.Y, adjustedVector2.X);

        // This makes the sweep counter-clockwise from _angle1, so the difference falls in [0, 2π).
        if (_angle2 < _angle1)
        {
            _angle2 += 2 * Math.PI;
        }

        var angleDiff = _angle2 - _angle1;
        
        // If the sweep is the long way round, the arc starts at the second arm instead. For
        // example, 10° and 300° give 290°, so the arc becomes 300° to 370°, which is 70°.
        if (angleDiff > Math.PI)
        {
            _angle1 = _angle2;
            _angle2 = _angle1 + (2 * Math.PI - angleDiff);
        }
    }

    private double CalculateAngle(Point3D point1, Point3D point2)
    {
        // Both points are measured from Center, so the result is the angle at the joint itself.
        var v1 = point1 - Center;
        var v2 = point2 - Center;
        
        v1.Normalize();
        v2.Normalize();
        
        var dot = Vector3D.DotProduct(v1, v2);
        // The clamp keeps Acos defined when rounding pushes the dot product just past ±1.
        dot = Math.Clamp(dot, -1.0, 1.0);
        
        return Math.Acos(dot) * 180 / Math.PI; // Convert to degrees
    }
}
