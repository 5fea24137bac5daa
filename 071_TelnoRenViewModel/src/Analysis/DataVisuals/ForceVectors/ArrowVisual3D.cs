namespace TelnoRen.ViewModel.Analysis.DataVisuals.ForceVectors;

using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;

/// <summary>
/// Visual3D primitive that draws a single arrow pointing in a specified direction.
/// Uses TubeVisual3D for the shaft and ModelVisual3D with MeshGeometry3D for the arrowhead.
/// </summary>
public sealed class ArrowVisual3D : ModelVisual3D
{
    private readonly TubeVisual3D _shaft;
    private readonly ModelVisual3D _head;
    private bool _isEditing;

    public static readonly DependencyProperty StartPointProperty =
        DependencyProperty.Register(
            nameof(StartPoint),
            typeof(Point3D),
            typeof(ArrowVisual3D),
            new UIPropertyMetadata(new Point3D(), (o, _) => ((ArrowVisual3D)o).UpdateGeometry()));

    public static readonly DependencyProperty EndPointProperty =
        DependencyProperty.Register(
            nameof(EndPoint),
            typeof(Point3D),
            typeof(ArrowVisual3D),
            new UIPropertyMetadata(new Point3D(), (o, _) => ((ArrowVisual3D)o).UpdateGeometry()));

    public static readonly DependencyProperty DiameterProperty =
        DependencyProperty.Register(
            nameof(Diameter),
            typeof(double),
            typeof(ArrowVisual3D),
            new UIPropertyMetadata(0.02, (o, _) => ((ArrowVisual3D)o).UpdateGeometry()));

    public static readonly DependencyProperty MaterialProperty =
        DependencyProperty.Register(
            nameof(Material),
            typeof(Material),
            typeof(ArrowVisual3D),
            new UIPropertyMetadata(new DiffuseMaterial(Brushes.Red), (o, _) => ((ArrowVisual3D)o).UpdateMaterial()));

    /// <summary>
    /// Gets or sets the start point of the arrow (tail).
    /// </summary>
    public Point3D StartPoint
    {
        get => (Point3D)GetValue(StartPointProperty);
        set => SetValue(StartPointProperty, value);
    }

    /// <summary>
    /// Gets or sets the end point of the arrow (head tip).
    /// </summary>
    public Point3D EndPoint
    {
        get => (Point3D)GetValue(EndPointProperty);
        set => SetValue(EndPointProperty, value);
    }

    /// <summary>
    /// Gets or sets the diameter of the arrow shaft.
    /// </summary>
    public double Diameter
    {
        get => (double)GetValue(DiameterProperty);
        set => SetValue(DiameterProperty, value);
    }

    /// <summary>
    /// Gets or sets the material used to color the arrow.
    /// </summary>
    public Material Material
    {
        get => (Material)GetValue(MaterialProperty);
        set => SetValue(MaterialProperty, value);
    }

    public ArrowVisual3D()
    {
        // Setting Diameter and Material on the children runs no property callbacks, but the flag
        // keeps any UpdateGeometry call from using _shaft or _head before both exist.
        _isEditing = true;

        _shaft = new TubeVisual3D
        {
            Path = new Point3DCollection(),
            Diameter = Diameter,
            Material = Material
        };

        _head = new ModelVisual3D
        {
            Content = new GeometryModel3D
            {
                Geometry = new MeshGeometry3D(),
                Material = Material,
                BackMaterial = Material
            }
        };

        Children.Add(_shaft);
        Children.Add(_head);

        _isEditing = false;
        // At construction StartPoint and EndPoint are both the origin, so this call draws nothing
        // until they are set.
        UpdateGeometry();
    }

    /// <summary>
    /// Begin editing mode to batch updates without triggering geometry recalculation.
    /// </summary>
    public void BeginEdit()
    {
        // Between BeginEdit and EndEdit, changes to StartPoint, EndPoint and Diameter only store
        // values. Only EndEdit rebuilds the geometry.
        _isEditing = true;
    }

    /// <summary>
    /// End editing mode and update the geometry.
    /// </summary>
    public void EndEdit()
    {
        _isEditing = false;
        UpdateGeometry();
    }

    private void UpdateGeometry()
    {
        if (_isEditing)
        {
            return;
        }

        var startPoint = StartPoint;
        var endPoint = EndPoint;

        // NaN, infinite or coordinates of 1,000,000 or more leave the previous shaft and head
        // unchanged rather than building broken geometry.
        if (!IsValidPosition(startPoint) || !IsValidPosition(endPoint))
        {
            return;
        }

        var direction = endPoint - startPoint;
        var length = direction.Length;

        // Below 0.000001 no direction can be normalised, so the last arrow drawn stays visible.
        if (length < 0.000001)
        {
            return;
        }

        direction.Normalize();

        // Arrow head size - make it proportional to the arrow length
        var headLength = Math.Min(Math.Max(length * 0.2, Diameter * 3), length);
        var shaftEnd = endPoint - direction * headLength;

        // Update shaft path
        _shaft.Path = headLength < length ? new Point3DCollection { startPoint, shaftEnd } : new Point3DCollection();
        _shaft.Diameter = Diameter;

        // Update arrow head geometry
        UpdateArrowHead(shaftEnd, endPoint, direction, Diameter * 2);
    }

    private void UpdateArrowHead(Point3D basePoint, Point3D tipPoint, Vector3D direction, double baseRadius)
    {
        // Generate arrow head mesh
        var mesh = (_head.Content as GeometryModel3D)?.Geometry as MeshGeometry3D;
        if (mesh == null)
            return;

        var positions = new Point3DCollection();
        var triIndices = new Int32Collection();

        // Create a cone pointing in the direction
        positions.Add(tipPoint); // Tip of arrow at index 0

        // Generate circle of points at the base
        var perpVector = GetPerpendicularVector(direction);
        // Because direction is a unit vector and perpVector is perpendicular to it, the cross
        // product is the third axis of the base circle's frame.
        var perpVector2 = Vector3D.CrossProduct(direction, perpVector);
        perpVector.Normalize();
        perpVector2.Normalize();

        const int segments = 12;
        for (int i = 0; i < segments; i++)
        {
            var angle = 2 * Math.PI * i / segments;
            // The head's base radius is twice the shaft diameter, so the cone is four times as
            // wide as the shaft.
            var offset = baseRadius * (Math.Cos(angle) * perpVector + Math.Sin(angle) * perpVector2);
            var point = basePoint + offset;
            positions.Add(point);
        }

        // Create triangles from tip to base circle
        for (int i = 0; i < segments; i++)
        {
            // The modulo wraps the last segment back to the first circle point, closing the cone.
            var nextIndex = (i + 1) % segments;
            triIndices.Add(0); // Tip
            // Circle points are at indices 1 to segments, so the index is one more than i.
            triIndices.Add(i + 1); // Current circle point
            triIndices.Add(nextIndex + 1); // Next circle point
        }

        // Add base circle for closed geometry
        positions.Add(basePoint); // Base center
        var baseCenterIndex = positions.Count - 1;

        for (int i = 0; i < segments; i++)
        {
            var nextIndex = (i + 1) % segments;
            // The base winding is the reverse of the sides so the cap faces away from the tip.
            triIndices.Add(baseCenterIndex);
            triIndices.Add(nextIndex + 1);
            triIndices.Add(i + 1);
        }

        // New collections are assigned instead of editing the existing ones, so the mesh changes
        // in one step.
        mesh.Positions = positions;
        mesh.TriangleIndices = triIndices;
    }

    private static Vector3D GetPerpendicularVector(Vector3D vector)
    {
        Vector3D perpVector;
        // Any axis almost parallel to the vector gives a near-zero cross product. X is crossed
        // unless the vector is mostly along X, in which case Y is used.
        if (Math.Abs(vector.X) < 0.9)
        {
            perpVector = new Vector3D(1, 0, 0);
        }
        else
        {
            perpVector = new Vector3D(0, 1, 0);
        }

        return Vector3D.CrossProduct(vector, perpVector);
    }

    private void UpdateMaterial()
    {
        _shaft.Material = Material;
        // The head has the same material on both sides, so the cone looks the same from inside.
        if (_head.Content is GeometryModel3D geometry)
        {
            geometry.Material = Material;
            geometry.BackMaterial = Material;
        }
    }

    private static bool IsValidPosition(Point3D point)
    {
        return !double.IsInfinity(point.X) && !double.IsNaN(point.X) &&
       !double.IsInfinity(point.Y) && !double.IsNaN(point.Y) &&
       !double.IsInfinity(point.Z) && !double.IsNaN(point.Z) &&
       Math.Abs(point.X) < 1000000 && Math.Abs(point.Y) < 1000000 && Math.Abs(point.Z) < 1000000;
    }
}
