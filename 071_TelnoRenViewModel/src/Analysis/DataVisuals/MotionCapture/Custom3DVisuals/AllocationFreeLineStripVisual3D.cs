using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals;

/// <summary>
/// A visual for displaying connected line segments as thick allocation-free quad strips.
/// Each segment is rendered as a pair of crossed quads (8 vertices, 12 triangle indices).
/// </summary>
public sealed class AllocationFreeLineStripVisual3D : ModelVisual3D
{
    private Point3DCollection? _positions;
    private Int32Collection? _indices;
    private MeshGeometry3D? _mesh;
    private GeometryModel3D? _model;
    private double _thickness;
    private Color _color = Colors.Gray;
    private int _segmentCount;

    public double Thickness
    {
        get => _thickness;
        // Only segments written after this change use the new thickness; existing vertices keep
        // their old width.
        set => _thickness = value;
    }

    public Color Color
    {
        get => _color;
        set
        {
            if (_color != value)
            {
                _color = value;
                // A new brush is built on each change because the existing material may be frozen
                // or shared.
                UpdateMaterial();
            }
        }
    }

    public AllocationFreeLineStripVisual3D()
    {
        // A thickness of 0.007 in scene units is the default width until Thickness is set.
        _thickness = 0.007;
    }

    /// <summary>
    /// Preallocates geometry buffers for the specified number of segments.
    /// Each segment = 8 vertices, 12 triangle indices (two crossed quads).
    /// Call this once before updating with SetSegment.
    /// </summary>
    public void EnsureCapacity(int segmentCount)
    {
        // Calling again with the same count keeps the existing buffers and the positions already
        // written.
        if (_segmentCount == segmentCount && _mesh is not null)
        {
            return;
        }

        _segmentCount = segmentCount;

        // Zero or negative hides the geometry but keeps the buffers, so a later call of the same
        // size can reuse them.
        if (segmentCount <= 0)
        {
            if (_model is not null)
            {
                _model.Geometry = null;
            }
            return;
        }

        // Each segment: 8 vertices, 12 indices (2 quads, 6 indices each)
        int vertexCount = segmentCount * 8;
        // For example 3 segments need 24 vertices and 36 indices.
        int indexCount = segmentCount * 12;

        // Allocate position array with placeholders
        if (_positions is null || _positions.Count != vertexCount)
        {
            // A new collection is required when the count changes, so every segment must be
            // rewritten afterwards, because the new points all start at the origin.
            _positions = new Point3DCollection(vertexCount);
            for (int i = 0; i < vertexCount; i++)
            {
                _positions.Add(new Point3D());
            }
        }

        // Allocate and build index array for all segments
        if (_indices is null || _indices.Count != indexCount)
        {
            _indices = new Int32Collection(indexCount);
            for (int seg = 0; seg < segmentCount; seg++)
            {
                // Segment n owns vertices 8n to 8n+7; its indices repeat the single-bone pattern
                // offset by that base.
                int baseIndex = seg * 8;
                // Quad 1 (width axis)
                _indices.Add(baseIndex + 0);
                _indices.Add(baseIndex + 1);
                _indices.Add(baseIndex + 2);
                _indices.Add(baseIndex + 2);
                _indices.Add(baseIndex + 1);
                _indices.Add(baseIndex + 3);
                // Quad 2 (height axis)
                _indices.Add(baseIndex + 4);
                _indices.Add(baseIndex + 5);
                _indices.Add(baseIndex + 6);
                _indices.Add(baseIndex + 6);
                _indices.Add(baseIndex + 5);
                _indices.Add(baseIndex + 7);
            }
            // A frozen index collection cannot be edited, so any change in size builds a new one
            // instead.
            _indices.Freeze();
        }

        // Create or update mesh
        if (_mesh is null)
        {
            _mesh = new MeshGeometry3D();
        }
        _mesh.Positions = _positions;
        _mesh.TriangleIndices = _indices;

        // Create model if needed
        if (_model is null)
        {
            _model = new GeometryModel3D();
            UpdateMaterial();
            Content = _model;
        }
        // This reattaches the mesh after Clear or a zero count has set Geometry to null.
        _model.Geometry = _mesh;
    }

    /// <summary>
    /// Updates the vertex positions for a specific segment.
    /// Does not allocate - reuses preallocated position array.
    /// </summary>
    public void SetSegment(int segmentIndex, Point3D start, Point3D end)
    {
        SetSegmentInternal(segmentIndex, start, end, null);
    }

    /// <summary>
    /// Updates the segment with a constrained second axis for better visual stability.
    /// The second axis is aligned with the provided plane normal.
    /// </summary>
    public void SetSegmentInPlane(int segmentIndex, Point3D start, Point3D end, Vector3D planeNormal)
    {
        SetSegmentInternal(segmentIndex, start, end, planeNormal);
    }

    private void SetSegmentInternal(int segmentIndex, Point3D start, Point3D end, Vector3D? planeNormal)
    {
        // Indices outside the current capacity are ignored silently rather than throwing.
        if (_positions is null || segmentIndex < 0 || segmentIndex >= _segmentCount)
        {
            return;
        }

        Vector3D segmentVector = end - start;
        double segmentLength = segmentVector.Length;

        Vector3D widthVector;
        Vector3D heightVector;

        double halfThickness = _thickness * 0.5;

        if (segmentLength < 0.0001)
        {
            // Degenerate segment, use arbitrary direction
            widthVector = new Vector3D(halfThickness, 0, 0);
            heightVector = new Vector3D(0, halfThickness, 0);
        }
        else if (planeNormal.HasValue)
        {
            // Use plane-constrained axes for stability
            widthVector = Vector3D.CrossProduct(segmentVector, planeNormal.Value);
            // When the segment is parallel to the plane normal, the cross product is near zero and
            // cannot be normalized; the code then falls back to Y, and after that to X.
            if (widthVector.LengthSquared < 0.0001)
            {
                // Segment is parallel to plane normal, fall back to computed axis
                widthVector = Vector3D.CrossProduct(segmentVector, new Vector3D(0, 1, 0));
                if (widthVector.LengthSquared < 0.0001)
                {
                    widthVector = Vector3D.CrossProduct(segmentVector, new Vector3D(1, 0, 0));
                }
            }
            widthVector.Normalize();
            widthVector *= halfThickness;

            // The height axis comes from the segment and the width, so with a plane normal the
            // second quad lies along that normal.
            heightVector = Vector3D.CrossProduct(segmentVector, widthVector);
            heightVector.Normalize();
            heightVector *= halfThickness;
        }
        else
        {
            // Calculate width vector (perpendicular to segment)
            widthVector = Vector3D.CrossProduct(segmentVector, new Vector3D(0, 1, 0));
            if (widthVector.LengthSquared < 0.0001)
            {
                widthVector = Vector3D.CrossProduct(segmentVector, new Vector3D(1, 0, 0));
            }
            widthVector.Normalize();
            widthVector *= halfThickness;

            heightVector = Vector3D.CrossProduct(segmentVector, widthVector);
            heightVector.Normalize();
            heightVector *= halfThickness;
        }

        int baseVertex = segmentIndex * 8;

        // Quad 1 (along width axis)
        _positions[baseVertex + 0] = new Point3D(start.X + widthVector.X, start.Y + widthVector.Y, start.Z + widthVector.Z);
        _positions[baseVertex + 1] = new Point3D(start.X - widthVector.X, start.Y - widthVector.Y, start.Z - widthVector.Z);
        _positions[baseVertex + 2] = new Point3D(end.X + widthVector.X, end.Y + widthVector.Y, end.Z + widthVector.Z);
        _positions[baseVertex + 3] = new Point3D(end.X - widthVector.X, end.Y - widthVector.Y, end.Z - widthVector.Z);

        // Quad 2 (along height axis)
        _positions[baseVertex + 4] = new Point3D(start.X + heightVector.X, start.Y + heightVector.Y, start.Z + heightVector.Z);
        _positions[baseVertex + 5] = new Point3D(start.X - heightVector.X, start.Y - heightVector.Y, start.Z - heightVector.Z);
        _positions[baseVertex + 6] = new Point3D(end.X + heightVector.X, end.Y + heightVector.Y, end.Z + heightVector.Z);
        _positions[baseVertex + 7] = new Point3D(end.X - heightVector.X, end.Y - heightVector.Y, end.Z - heightVector.Z);
    }

    /// <summary>
    /// Clears the visual content.
    /// </summary>
    public void Clear()
    {
        // Keeps the buffers but rejects every SetSegment call until EnsureCapacity sets a count
        // again; EnsureCapacity then restores the geometry even if the count is unchanged.
        _segmentCount = 0;
        if (_model is not null)
        {
            _model.Geometry = null;
        }
    }

    private void UpdateMaterial()
    {
        if (_model is null)
        {
            return;
        }

        var brush = new SolidColorBrush(_color);
        var diffuse = new DiffuseMaterial(brush);
        _model.Material = diffuse;
        _model.BackMaterial = diffuse;
    }
}
