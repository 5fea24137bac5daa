using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals;

/// <summary>
/// Draws one bone as two crossed quads sharing the bone axis, so it keeps some width from any
/// viewing angle; SetPositions only rewrites the eight points and never reallocates them.
/// </summary>
public class AllocationFreeBoneVisual3D : ModelVisual3D
{
    private readonly Point3DCollection _positions;
    private double _thickness;

    public Point3DCollection Points => _positions;

    /// <summary>
    /// Initializes a new instance of the <see cref="AllocationFreeBoneVisual3D"/> class.
    /// </summary>
    public AllocationFreeBoneVisual3D(double thickness, Color color, double opacity = 0.6)
    {
        _thickness = thickness;
        // The mesh keeps this same collection, so writing into it through Points or SetPositions
        // changes the drawn geometry without replacing the mesh.
        _positions = new Point3DCollection(8);
        
        // Preallocate 8 points for two crossed quads, each represented as 2 triangles
        // (start_top, start_bottom, end_top, end_bottom)
        for (var i = 0; i < 8; ++i)
        {
            _positions.Add(new Point3D());
        }

        var indices = new Int32Collection(12)
        {
            0, 1, 2,
            2, 1, 3,
            4, 5, 6,
            6, 5, 7
        };
        // The indices never change, because the vertex layout is fixed at eight points.
        indices.Freeze();

        var mesh = new MeshGeometry3D
        {
            Positions = _positions,
            TriangleIndices = indices
        };

        // One material is used for both faces because the quads have no volume, so their back
        // faces are visible whenever the camera is behind them.
        SolidColorBrush material = new(color) { Opacity = opacity };
        var diffuse = new DiffuseMaterial(material);
        
        var model = new GeometryModel3D(mesh, diffuse)
        {
            BackMaterial = diffuse
        };

        Content = model;
        Model = model;
    }

    protected GeometryModel3D Model { get; }

    protected void UpdateThickness(double thickness)
    {
        // Takes effect only at the next SetPositions call; the current vertices are not rebuilt.
        _thickness = thickness;
    }

    /// <summary>
    /// Updates vertex positions after both endpoints are known.
    /// </summary>
    public void SetPositions(Point3D start, Point3D end)
    {
        // Construct a width and height axis relative to the bone's direction
        Vector3D boneVector = end - start;
        double boneLength = boneVector.Length;

        Vector3D widthVector;
        Vector3D heightVector;
        
        // Half thickness used to scale both axes.
        var thicknessVector = _thickness * 0.5;

        // Below this length the cross products would be near zero and Normalize would yield NaN,
        // so fixed axes give a small cross at the point instead.
        if (boneLength < 0.0001)
        {
            // Degenerate bone, use arbitrary direction
            widthVector = new Vector3D(thicknessVector, 0, 0);
            heightVector = new Vector3D(0, thicknessVector, 0);
        }
        else
        {
            // Calculate width vector (perpendicular to bone)
            // Use the Y axis (vertical) as reference when possible
            widthVector = Vector3D.CrossProduct(boneVector, new Vector3D(0, 1, 0));
            
            // If bone is parallel to Y axis, use X axis instead
            if (widthVector.LengthSquared < 0.0001)
            {
                // The cross product with Y vanishes for a vertical bone, so X is used as the
                // reference axis, which is then perpendicular to the bone.
                widthVector = Vector3D.CrossProduct(boneVector, new Vector3D(1, 0, 0));
            }

            widthVector.Normalize();
            widthVector *= thicknessVector;

            // Calculate height vector (perpendicular to both bone and width)
            heightVector = Vector3D.CrossProduct(boneVector, widthVector);
            heightVector.Normalize();
            heightVector *= thicknessVector;
        }

        // Update vertex positions for both quads
        // Quad 1 (along width axis)
        _positions[0] = new Point3D(
            start.X + widthVector.X,
            start.Y + widthVector.Y,
            start.Z + widthVector.Z);
        
        // Points 0 to 3 are laid out as start plus, start minus, end plus, end minus, matching the
        // index triangles 0,1,2 and 2,1,3.
        _positions[1] = new Point3D(
            start.X - widthVector.X,
            start.Y - widthVector.Y,
            start.Z - widthVector.Z);
        
        _positions[2] = new Point3D(
            end.X + widthVector.X,
            end.Y + widthVector.Y,
            end.Z + widthVector.Z);
        
        _positions[3] = new Point3D(
            end.X - widthVector.X,
            end.Y - widthVector.Y,
            end.Z - widthVector.Z);

        // Quad 2 (along height axis)
        _positions[4] = new Point3D(
            start.X + heightVector.X,
            start.Y + heightVector.Y,
            start.Z + heightVector.Z);
        
        _positions[5] = new Point3D(
            start.X - heightVector.X,
            start.Y - heightVector.Y,
            start.Z - heightVector.Z);
        
        _positions[6] = new Point3D(
            end.X + heightVector.X,
            end.Y + heightVector.Y,
            end.Z + heightVector.Z);
        
        _positions[7] = new Point3D(
            end.X - heightVector.X,
            end.Y - heightVector.Y,
            end.Z - heightVector.Z);
    }
}
