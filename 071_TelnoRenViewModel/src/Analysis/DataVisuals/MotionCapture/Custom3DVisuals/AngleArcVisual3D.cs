/*
 * Draws a filled wedge with an outlined arc for the smallest angle, seen from Center, between any
 * two of the Points, plus a billboard label showing that angle in whole degrees. Every dependency
 * property change calls UpdateVisual, which does nothing while _isEditing is set, so StartEdit and
 * EndEdit let several changes cause a single rebuild. UpdateVisual runs CalculateAngleProperties
 * first because the border, the mesh and the label all read the angles, end points and vectors it
 * stores. Arc points are laid out on a flat circle and mapped into 3D by
 * DataVisualUtils.AdjustForCameraAngle for the camera angle given at construction.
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
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.WpfFramework;
using MelraLin.WpfFramework.Helpers;
using Math = System.Math;
using TelnoRen.ViewModel.Analysis.DataVisuals.Common;
using TelnoRen.ViewModel.Extensions;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals;

public sealed class AngleArcVisual3D : ModelVisual3D
{
    // Fields
    private bool _isEditing;
    /// <summary>
    /// Smallest pairwise angle in degrees, from 0 to 180, from CalculateAngle; it is measured in
    /// 3D, while the drawn sweep uses the camera-adjusted directions.
    /// </summary>
    private double _arcAngle;
    /// <summary>
    /// Start and end of the drawn sweep in radians; after CalculateAngleProperties, _angle2 is at
    /// least _angle1 and at most π larger.
    /// </summary>
    private double _angle1;
    private double _angle2;
    private Point3D _arcPoint1;
    private Point3D _arcPoint2;
    /// <summary>
    /// Offsets from Center to the two chosen points, not normalized; the label direction is derived
    /// from them.
    /// </summary>
    private Vector3D _vector1;
    private Vector3D _vector2;
    private readonly AngleBillboardVisual3D _angleBillboard;
    private readonly LinesVisual3D _borderVisual;
    private readonly ModelVisual3D _meshVisual;
    private readonly CameraAngleEnum _cameraAngle;

    // Constants
    private const int AngleArcSegments = 36;
    /// <summary>
    /// Fixed world distance from Center to the label, not multiplied by visualScale.
    /// </summary>
    private const double TextOffsetDistance = 0.05;

    // DependencyProperties
    public static readonly DependencyProperty BorderBrushProperty =
        DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(AngleArcVisual3D),
            new UIPropertyMetadata(Brushes.Gray, (o, _) => ((AngleArcVisual3D)o).UpdateVisual()));

    public Brush BorderBrush
    {
        get => (Brush)GetValue(BorderBrushProperty);
        set => SetValue(BorderBrushProperty, value);
    }

    public static readonly DependencyProperty BorderDiameterProperty =
        DependencyProperty.Register("BorderDiameter", typeof(double), typeof(AngleArcVisual3D),
            new UIPropertyMetadata(0.0, (o, _) => ((AngleArcVisual3D)o).UpdateVisual()));

    public double BorderDiameter
    {
        get => (double)GetValue(BorderDiameterProperty);
        set => SetValue(BorderDiameterProperty, value);
    }

    public static readonly DependencyProperty CenterProperty =
        DependencyProperty.Register("Center", typeof(Point3D), typeof(AngleArcVisual3D),
            new UIPropertyMetadata(new Point3D(), (o, _) => ((AngleArcVisual3D)o).UpdateVisual()));

    public Point3D Center
    {
        get => (Point3D)GetValue(CenterProperty);
        set => SetValue(CenterProperty, value);
    }

    public static readonly DependencyProperty FillProperty =
        DependencyProperty.Register("Fill", typeof(Brush), typeof(AngleArcVisual3D),
            new UIPropertyMetadata(Brushes.White, (o, _) => ((AngleArcVisual3D)o).UpdateVisual()));

    public Brush Fill
    {
        get => (Brush)GetValue(FillProperty);
        set => SetValue(FillProperty, value);
    }

    public static readonly DependencyProperty PointsProperty =
        DependencyProperty.Register("Points", typeof(Point3DCollection), typeof(AngleArcVisual3D),
            new UIPropertyMetadata(new Point3DCollection(), (o, _) => ((AngleArcVisual3D)o).UpdateVisual()));

    public Point3DCollection Points
    {
        get => (Point3DCollection)GetValue(PointsProperty);
        set => SetValue(PointsProperty, value);
    }

    public static readonly DependencyProperty RadiusProperty =
        DependencyProperty.Register("Radius", typeof(double), typeof(AngleArcVisual3D),
            new UIPropertyMetadata(0.0, (o, _) => ((AngleArcVisual3D)o).UpdateVisual()));

    public double Radius
    {
        get => (double)GetValue(RadiusProperty);
        set => SetValue(RadiusProperty, value);
    }

    public AngleArcVisual3D(float visualScale, CameraAngleEnum identifierCameraAngle)
    {
        // Each property set below calls UpdateVisual, which would reach _borderVisual and
        // _meshVisual before they exist; the flag stops that until setup ends.
        _isEditing = true;
        _cameraAngle = identifierCameraAngle;

        _angleBillboard = new AngleBillboardVisual3D();
        Children.Add(_angleBillboard);

        var skeletonBrush = new SolidColorBrush(Extensions.ColorExtensions.Adapt(SkeletonUtil.SkeletonColor));
        Fill = BrushHelper.ChangeOpacity(skeletonBrush, opacity: 0.5);

        BorderBrush = skeletonBrush;
        // Sizes scale linearly: visualScale 2 gives a border of 0.014 and a radius of 0.14.
        BorderDiameter = 0.007 * visualScale;

        Points = new Point3DCollection();
        Radius = 0.07 * visualScale;

        // The line and mesh visuals are not added as children; only their Content models go into
        // this visual's Model3DGroup below.
        _borderVisual = new LinesVisual3D
        {
            Thickness = BorderDiameter,
            Points = [],
            Color = BorderBrush is SolidColorBrush solidBrush ? solidBrush.Color : Colors.Gray
        };

        // Create the mesh visual
        var mesh = new MeshGeometry3D
        {
            Positions = [],
            TriangleIndices = []
        };

        // The same Fill goes on the front and the back, so the wedge shows from either side.
        var meshGeometry = new GeometryModel3D
        {
            Geometry = mesh,
            Material = new DiffuseMaterial(Fill),
            BackMaterial = new DiffuseMaterial(Fill)
        };

        _meshVisual = new ModelVisual3D {Content = meshGeometry};

        // Combine both visuals
        Content = new Model3DGroup
        {
            Children = {_borderVisual.Content, _meshVisual.Content}
        };

        _isEditing = false;

        // With Points still empty, this first pass clears the geometry and hides the label.
        UpdateVisual();
    }

    /// <summary>
    /// Edits do not nest: the first EndEdit re-enables updates and rebuilds, even inside an outer
    /// StartEdit.
    /// </summary>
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

    public void UpdateFontSize(float visualScale, double scale = 0.75)
    {
        _angleBillboard?.UpdateFontSize(visualScale, scale);
    }

    /// <summary>
    /// Both sizes change inside one edit, so the arc is rebuilt once instead of twice.
    /// </summary>
    public void UpdateVisualScale(float visualScale)
    {
        StartEdit();
        BorderDiameter = 0.007 * visualScale;
        Radius = 0.07 * visualScale;
        EndEdit();
    }

    private void UpdateVisual()
    {
        if (_isEditing)
        {
            return; // Prevent updates while editing
        }

        // Fewer than two points define no angle, so the label is hidden and both the border and
        // the mesh are emptied.
        if (Points.Count < 2)
        {
            _angleBillboard.IsRendering = false;
            _borderVisual.Points = [];
            if (_meshVisual.Content is GeometryModel3D meshGeometry &&
                meshGeometry.Geometry is MeshGeometry3D mesh)
            {
                mesh.Positions.Clear();
                mesh.TriangleIndices.Clear();
            }

            return;
        }

        // Calculate the two points that form the smallest angle
        CalculateAngleProperties();

        // Update visual components
        UpdateBorderVisual();
        UpdateInnerMesh();
        // Runs last because it reads _arcAngle and the vectors set by CalculateAngleProperties.
        UpdateAngleBillboardText();
    }

    /// <summary>
    /// Compares each unordered pair once, so 3 points give 3 pairs and n points give n(n-1)/2
    /// pairs.
    /// </summary>
    private void CalculateAngleProperties()
    {
        double minAngle = double.MaxValue;
        Point3D p1 = default, p2 = default;

        // Find the two points with the smallest angle from center
        for (int i = 0; i < Points.Count - 1; i++)
        {
            for (int j = i + 1; j < Points.Count; j++)
            {
                double angle = CalculateAngle(Points[i], Points[j]);

                // The strict comparison keeps the earlier pair when two pairs have the same angle.
                if (angle >= minAngle)
                {
                    continue;
                }

                minAngle = angle;
                p1 = Points[i];
                p2 = Points[j];
            }
        }

        _arcAngle = minAngle;
        _arcPoint1 = p1;
        _arcPoint2 = p2;

        // Store vectors for later use
        _vector1 = _arcPoint1 - Center;
        _vector2 = _arcPoint2 - Center;

        // Calculate starting and ending angles
        var xyz1 = DataVisualUtils.AdjustForCameraAngle(_cameraAngle, _vector1.X, _vector1.Y, _vector1.Z);
        var xyz2 = DataVisualUtils.AdjustForCameraAngle(_cameraAngle, _vector2.X, _vector2.Y, _vector2.Z);

        // Atan2 gives each direction in the camera-adjusted plane, in the range -π to π.
        _angle1 = Math.Atan2(xyz1.Y, xyz1.X);
        _angle2 = Math.Atan2(xyz2.Y, xyz2.X);

        // Ensure we draw the arc in the right direction (the shortest path around circle)
        if (_angle2 < _angle1)
        {
            // Example: _angle1 = 3π/4 and _angle2 = -3π/4 becomes 5π/4, a sweep of π/2 across the
            // ±π seam.
            _angle2 += 2 * Math.PI;
        }

        // Check if we should go the other way around the circle
        double angleDiff = _angle2 - _angle1;
        // Example: _angle1 = 0.1 and _angle2 = 5.0 give a difference of 4.9, so the sweep starts
        // at 5.0 and ends near 6.383, which is 0.1 + 2π, covering about 1.383 rad.
        if (angleDiff > Math.PI)
        {
            // _angle1 is reassigned first, so the next line computes _angle2 + (2π − angleDiff).
            _angle1 = _angle2;
            _angle2 = _angle1 + (2 * Math.PI - angleDiff);
        }
    }

    /// <summary>
    /// LinesVisual3D draws each consecutive pair of points as a separate segment, so the 36
    /// segments add 72 points, with each inner point added twice.
    /// </summary>
    private void UpdateBorderVisual()
    {
        // Calculate and update the border line points for the arc
        var borderPoints = new Point3DCollection();

        for (int i = 0; i < AngleArcSegments; i++)
        {
            // Calculate angle for this segment
            double angle = _angle1 + ((_angle2 - _angle1) * i / AngleArcSegments);
            var point = GetArcPoint(Center, Radius, angle);

            // For the last segment, i + 1 equals AngleArcSegments, so the end point lands exactly
            // on _angle2.
            double nextAngle = _angle1 + ((_angle2 - _angle1) * (i + 1) / AngleArcSegments);
            var nextPoint = GetArcPoint(Center, Radius, nextAngle);

            borderPoints.Add(point);
            borderPoints.Add(nextPoint);
        }

        // Update LinesVisual3D points
        _borderVisual.Points = borderPoints;
        _borderVisual.Color = BorderBrush is SolidColorBrush solidBrush ? solidBrush.Color : Colors.Gray;
        _borderVisual.Thickness = BorderDiameter;
    }

    /// <summary>
    /// Builds a triangle fan: index 0 is Center, indices 1 to 37 are arc points, both ends
    /// included, giving 36 triangles and 108 indices.
    /// </summary>
    private void UpdateInnerMesh()
    {
        // Create positions list with center point first, followed by arc points
        var positions = new List<Point3D> {Center};

        // Add points along the arc
        for (int i = 0; i <= AngleArcSegments; i++)
        {
            double segmentRatio = i / (double)AngleArcSegments;
            double angle = _angle1 + ((_angle2 - _angle1) * segmentRatio);
            var point = GetArcPoint(Center, Radius, angle);
            positions.Add(point);
        }

        // Create triangle indices to form a fan from the center
        var triangles = new List<int>();
        for (int i = 1; i < positions.Count - 1; i++)
        {
            // Triangle from center to current point to next point
            triangles.Add(0);        // Center point index
            triangles.Add(i);        // Current point index
            triangles.Add(i + 1);    // Next point index
        }

        // Update the mesh
        if (_meshVisual.Content is not GeometryModel3D meshGeometry ||
            meshGeometry.Geometry is not MeshGeometry3D mesh)
        {
            return;
        }

        // New collections replace the old ones, so the point count may change between rebuilds.
        mesh.Positions = new Point3DCollection(positions);
        mesh.TriangleIndices = new Int32Collection(triangles);
    }

    /// <summary>
    /// Places the label on the side of Center opposite the bisector of the two directions, so it
    /// stays clear of the wedge.
    /// </summary>
    private void UpdateAngleBillboardText()
    {
        // Position angle text in the middle of the arc, slightly outside
        var midVector = (_vector1 + _vector2) / 2;
        midVector.Normalize();

        // Position the text on the outside of the arc
        var textDirection = -midVector; // Opposite of vector direction
        var textPos = Center + (textDirection * TextOffsetDistance);

        // Update billboard
        _angleBillboard.IsRendering = true;
        _angleBillboard.Position = textPos;
        // The billboard wraps Value modulo 360, but this value never exceeds 180.
        _angleBillboard.Value = (int)Math.Round(_arcAngle);
    }

    /// <summary>
    /// Returns degrees from 0 to 180; for example, perpendicular offsets have a dot product of 0,
    /// which gives 90.
    /// </summary>
    private double CalculateAngle(Point3D point1, Point3D point2)
    {
        var vector1 = point1 - Center;
        var vector2 = point2 - Center;
        vector1.Normalize();
        vector2.Normalize();

        double cos = Vector3D.DotProduct(vector1, vector2);
        // Clamping keeps Acos defined when rounding pushes the dot product of unit vectors
        // slightly past ±1.
        return Math.Acos(Math.Clamp(cos, -1, 1)) * (180.0 / Math.PI);
    }

    /// <summary>
    /// The point lies on a circle in the local x-y plane with z 0, for example (0.07, 0, 0) at
    /// angle 0; it is then mapped for the camera angle and moved by center.
    /// </summary>
    private Point3D GetArcPoint(Point3D center, double radius, double angle)
    {
        double x = radius * Math.Cos(angle);
        double y = radius * Math.Sin(angle);

        var point = DataVisualUtils.AdjustForCameraAngle(_cameraAngle, x, y, 0).ToPoint3D();
        point.Offset(center.X, center.Y, center.Z);
        return point;
    }
}
