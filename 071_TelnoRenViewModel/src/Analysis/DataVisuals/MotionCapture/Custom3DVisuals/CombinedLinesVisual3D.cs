using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Components;
using MelraLin.Utils.Types;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals.Helpers;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using Quaternion = System.Windows.Media.Media3D.Quaternion;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals;

/// <summary>
/// Renders all lines in the collection as tubes using a single <see cref="MeshGeometry3D"/>.
/// Each <see cref="Line"/> is a continuous path through an ordered collection of 3D points.
/// Consecutive points are connected with cross-section rings (8-sided polygons) to create
/// a tube effect, with parallel transport frames ensuring smooth rotation along the path.
/// </summary>
public sealed partial class CombinedLinesVisual3D : ModelVisual3D,
    IVisual3DTooltip,
    IVisual3DMouseHoverEvents,
    IVisual3DDefaultColor
{
    /// <summary>
    /// Sets a label for the tooltip so we know which joint markers metadata is being moved
    /// </summary>
    public string JointName { get; set; } = "Joint";

    // =========================================================================
    // Tube parameters
    // =========================================================================

    private double _tubeRadius;
    /// <summary>
    /// Radius the current meshes were built with; kept separate from _tubeRadius so a rebuild can
    /// tell whether geometry is stale.
    /// </summary>
    private double _builtRadius;

    public CombinedLinesVisual3D(float visualScale, Vector3 cameraPosition)
    {
        // Radius is 0.4% of the visual scale, so a scale of 10 gives a tube radius of 0.04;
        // UpdateVisualScale must use the same factor.
        _tubeRadius = visualScale * 0.004;
        _cameraPosition = cameraPosition;
    }

    // =========================================================================
    // Per-tube visual bookkeeping (for mouse hover highlight)
    // =========================================================================

    /// <summary>
    /// Stores per-tube metadata needed for hover highlight enter/leave.
    /// Null line references mean "no hover tube" — excluded from hover lookups.
    /// </summary>
    private readonly List<TubeEntry> _tubeVisuals = new();

    /// <summary>
    /// Updates the tube radius when the visual scale changes.
    /// Only triggers a full mesh rebuild if the radius actually changed.
    /// </summary>
    public void UpdateVisualScale(float visualScale)
    {
        var newRadius = visualScale * 0.004;
        // Changes below 1e-6 are treated as no change, so small float jitter in the scale does not
        // force a full mesh rebuild.
        if (Math.Abs(newRadius - _tubeRadius) < 1e-6) return;
        
        _tubeRadius = newRadius;
        UpdateVisual3D();
    }

    // =========================================================================
    // Dependency properties
    // =========================================================================

    public static readonly DependencyProperty LinesProperty = DependencyProperty.Register(
        nameof(Lines),
        typeof(Line[]),
        typeof(CombinedLinesVisual3D),
        new UIPropertyMetadata(
            Array.Empty<Line>(),
            static (o, _) => ((CombinedLinesVisual3D)o).UpdateVisual3D()));

    public Line[] Lines
    {
        // Defaults to an empty array, so readers see no lines rather than null until a value is
        // set.
        get => (Line[])GetValue(LinesProperty);
        set => SetValue(LinesProperty, value);
    }

    // =========================================================================
    // IVisual3DTooltip
    // =========================================================================

    public string TooltipText => JointName + " Trace";
    
    // =========================================================================
    // IVisual3DDefaultColor
    // =========================================================================

    private Color _defaultColor = Colors.Orange;
    /// <summary>
    /// Setting this only stores the color; tubes already built keep the materials they were created
    /// with.
    /// </summary>
    public Color DefaultColor
    {
        get => _defaultColor;
        set => _defaultColor = value;
    }
    
    // =========================================================================
    // IVisual3DMouseHoverEvents
    // =========================================================================

    public void OnMouseEnter(UserControl viewPortUserControl,
        MotionCaptureToolsEnum activeTool)
    {
        // Each tube gets its own highlight built from its own stored brush, so tubes of different
        // colors stay distinct while hovered.
        foreach (var entry in _tubeVisuals)
        {
            // Entries whose brush is not a solid color keep their current material and are left
            // unhighlighted.
            if (entry.Material.Brush is not SolidColorBrush brush) continue;

            // Each channel is raised by 60 and capped at 255, so orange (255,165,0) becomes
            // (255,225,60).
            var brightened = BrightenColor(brush.Color, 60);
            var highlight = new MaterialGroup();
            highlight.Children.Add(new DiffuseMaterial(new SolidColorBrush(brightened)));
            // The emissive part at alpha 60 adds a faint glow, so the highlight still shows on
            // faces turned away from the lights.
            highlight.Children.Add(new EmissiveMaterial(new SolidColorBrush(
                Color.FromArgb(60, brightened.R, brightened.G, brightened.B))));
            // Only the material on the model is swapped; the stored Material stays the original so
            // OnMouseLeave can restore it.
            entry.Model.Material = highlight;
        }
    }

    public void OnMouseLeave(UserControl viewPortUserControl,
        MotionCaptureToolsEnum activeTool)
    {
        // Restore the stored original materials — no allocations
        foreach (var entry in _tubeVisuals) entry.Model.Material = entry.Material;
    }

    /// <summary>
    /// The cap at 255 stops the byte cast from wrapping, so 220 + 60 gives 255 and never 24; alpha
    /// is kept unchanged.
    /// </summary>
    private static Color BrightenColor(Color color, int amount) =>
        Color.FromArgb(color.A,
            (byte)Math.Min(255, color.R + amount),
            (byte)Math.Min(255, color.G + amount),
            (byte)Math.Min(255, color.B + amount));

    // =========================================================================
    // Tube mesh generation
    // =========================================================================

    /// <summary>
    /// Stores each tube's visual, model, line reference, and per-tube material
    /// needed for mouse-hover highlight enter/leave.
    /// Line is nullable so the hover tube entry can be excluded from lookups.
    /// </summary>
    private sealed class TubeEntry
    {
        public required ModelVisual3D Visual { get; init; }
        public required GeometryModel3D Model { get; init; }
        public Line? Line { get; set; }
        /// <summary>
        /// Holds the tube's non-highlighted material; hover code reads its brush and restores it on
        /// leave.
        /// </summary>
        public required DiffuseMaterial Material { get; set; }
    }

    // =========================================================================
    // Static geometry helpers
    // =========================================================================

    /// <summary>
    /// Checks if two lines have identical content (same points and color).
    /// Used to skip rebuilding tubes that haven't changed, but still detect color changes.
    /// </summary>
    private static bool LineContentEquals(Line a, Line b)
    {
        // Color is compared first, so a color-only change is caught even when both lines share the
        // same points array.
        if (!a.Color.Equals(b.Color)) return false;

        // Both null or same reference - equal
        if (ReferenceEquals(a.Points, b.Points)) return true;

        // Different array lengths - not equal
        if (a.Points.Length != b.Points.Length) return false;

        // Check each point for value equality
        for (var i = 0; i < a.Points.Length; i++)
        {
            // Exact comparison, so any tiny coordinate change counts as different and forces a
            // rebuild of that tube.
            if (a.Points[i] != b.Points[i]) return false;
        }

        return true;
    }

    /// <summary>
    /// Builds a tube mesh function that connects a sequence of 3D points into a continuous tube.
    /// Each point in the path gets a ring of 8 vertices (cross-section), and faces are
    /// created between consecutive rings to form the tube surface.
    /// 
    /// PARALLEL TRANSPORT FRAMES:
    /// To prevent the cross-sections from twisting as the path bends, we maintain a stable
    /// orthonormal frame (right, up, forward) that rotates with the path.
    /// - forward = tangent direction (where the path is going)
    /// - right/up = perpendicular basis that rotates smoothly with the path
    /// - Each point's ring is computed as: center + (right * radius * cos(θ) + up * radius * sin(θ))
    /// - The frame is updated deterministically from consecutive points (parallel transport)
    /// given an initial normal, with no reliance on external vectors.
    /// 
    /// FACE GENERATION:
    /// For each pair of consecutive rings (base → tip), we create 8 quads (2 triangles each),
    /// filling the gap between them. Total triangles scale linearly with the number of
    /// rings: (rings - 1) * 8 * 2.
    /// </summary>
    private static MeshGeometry3D BuildTubeMesh(
        List<Point3D> path,
        double radius)
    {
        // Parallel transport (also called rotation-minimizing frames) maintains
        // a stable orthonormal basis that rotates smoothly with the path,
        // preventing twist artifacts and cylinder distortion around curves.
        var mesh = new MeshGeometry3D();
        var n = path.Count;
        // One point gives no direction to build a ring from, so zero or one point yields an empty
        // frozen mesh.
        if (n < 2)
        {
            mesh.Freeze();
            return mesh;
        }

        var positions = new Point3DCollection(capacity: n * ThetaDiv);
        var normals = new Vector3DCollection(capacity: n * ThetaDiv);
        // Six indices per quad, ThetaDiv quads per ring gap: 5 points give 4 * 8 * 6 = 192
        // indices.
        var indices = new Int32Collection(capacity: (n - 1) * ThetaDiv * 6);

        // --- Compute per-vertex tangents via forward/backward differences ----------
        //   The tangent at each point defines the local direction of travel. It is
        //   central difference for interior points and one-sided for endpoints.
        var tangents = new Vector3D[n];

        // Fallback for degenerate tangents (zero-length, i.e. repeated points).
        var prevNormal = new Vector3D(0, 0, 1);

        for (var i = 0; i < n; i++)
        {
            Vector3D t;
            // End points use a one-sided difference and interior points a central difference over
            // both neighbors.
            if (i == 0)
                t = path[1] - path[0];
            else if (i == n - 1)
                t = path[n - 1] - path[n - 2];
            else
                t = path[i + 1] - path[i - 1];

            // A near-zero difference comes from repeated points; normalizing it would produce NaN,
            // so the last good tangent is reused.
            if (t.LengthSquared > 1e-10)
            {
                t.Normalize();
                // Before any valid tangent is seen, the fallback is +Z, so an all-repeated path
                // still gets a usable direction.
                prevNormal = t; // Track last valid tangent for fallback
            }
            else
                t = prevNormal; // Fall back to last valid tangent for degenerate case

            tangents[i] = t;
        }

        // --- Compute parallel transport frames along the path ----------
        //   This maintains a stable orthonormal basis that rotates smoothly with the path.
        //   Eliminates twist artifacts and cylinder distortion around curves.
        var frames = ComputeParallelTransportFrames(tangents);

        // --- Generate vertex rings & associated frames along the path ----------
        //   Each ring consists of a vertex center, computed "right" direction,
        //   and "up" directions, transporting from the previous.
        for (var i = 0; i < n; i++)
        {
            var center = path[i];
            // The frame is perpendicular to the tangent, so every ring lies in the plane across
            // the path's direction of travel.
            var (right, up) = frames[i];

            // Ring of vertices around this center
            for (var j = 0; j < ThetaDiv; j++)
            {
                // Directional vector from the center of the current (parallel transport) ring
                // to the point on the cross-section (right and up, projected onto the radius
                // and angle θ, the vertex angle around the current ring);
                var crossSectionX = _crossSectionCos[j];
                var crossSectionY = _crossSectionSin[j];
                // right and up are unit length and perpendicular, so this is a unit vector and can
                // also serve directly as the vertex normal.
                var crossSectionDirection = right * crossSectionX + up * crossSectionY;
                var p = center + crossSectionDirection * radius;

                positions.Add(p);
                // Each vertex gets its own radial normal, and vertices are not shared between
                // rings, so the tube shades smoothly around its circumference.
                normals.Add(crossSectionDirection); // Normal points outward from cross-section
            }
        }

        // --- Generate face indices - rings (triangle strips) ---------------------
        //   Each consecutive ring pair is connected with 8 quads, each 2 triangles
        //   in a consistent winding order, facing out around the tube. The tube has
        //   no flat top or bottom caps.
        for (var ring = 0; ring < n - 1; ring++)
        {
            var baseRing = ring * ThetaDiv;
            var nextRing = (ring + 1) * ThetaDiv;

            for (var j = 0; j < ThetaDiv; j++)
            {
                // The modulo closes the ring, so the last quad joins vertex 7 back to vertex 0.
                var nextVertex = (j + 1) % ThetaDiv; // Wrap around to get quad fill
                var i0 = baseRing + j; // Triangle last frame, current vertex
                var i1 = baseRing + nextVertex; // Triangle last frame, previous vertex
                var i2 = nextRing + j; // Triangle current frame, current vertex
                var i3 = nextRing + nextVertex; // Triangle current frame, previous vertex

                // CCW winding = outward-facing normals (right-hand rule).
                indices.Add(i0);
                // Both triangles use the same winding, so the whole surface faces one way and
                // back-face culling treats it consistently.
                indices.Add(i1);
                indices.Add(i2); // THIS group is next ring
                indices.Add(i1);
                indices.Add(i3);
                indices.Add(i2); // THIS group is next ring
            }
        }

        // Assign the buffers and make the mesh immutable
        mesh.Positions = positions;
        mesh.Normals = normals;
        mesh.TriangleIndices = indices;
        // Frozen so the mesh cannot change after it is built and can be shared across threads.
        mesh.Freeze();
        
        return mesh;
    }

    /// <summary>
    /// Computes parallel-transported coordinate frames along a path of tangent vectors.
    /// 
    /// Parallel transport (also called rotation-minimizing frames) maintains a stable
    /// orthonormal basis that rotates smoothly with the path, preventing twist artifacts
    /// and cylinder distortion around curves.
    /// 
    /// For each segment:
    /// 1. Compute the rotation axis from the cross product of consecutive tangents
    /// 2. Compute the rotation angle from the dot product
    /// 3. Transport the previous normal by applying this rotation
    /// 4. Project onto the plane perpendicular to the new tangent to maintain orthogonality
    /// 5. Compute binormal from cross product to ensure right-handed basis
    /// </summary>
    /// <param name="tangents">Normalized tangent vectors along the path</param>
    /// <returns>Array of (right, up) frame pairs for each point in the path</returns>
    private static (Vector3D right, Vector3D up)[] ComputeParallelTransportFrames(Vector3D[] tangents)
    {
        var count = tangents.Length;
        var frames = new (Vector3D, Vector3D)[count];
        
        // Initialize first frame: right (normal), up (binormal)
        // Normal is an arbitrary perpendicular to the first tangent
        var tangent = tangents[0];
        // Only the first frame is chosen freely; every later frame is derived from it, so the tube
        // does not twist along the path.
        var normal = FindPerpendicular(tangent);
        var binormal = Vector3D.CrossProduct(tangent, normal);
        binormal.Normalize();
        
        frames[0] = (normal, binormal);
        
        // Transport frame along path
        for (var i = 1; i < count; i++)
        {
            var prevTangent = tangents[i - 1];
            var currTangent = tangents[i];
            
            // Track the previous orthonormal Vector3D basis
            var prevNormal = frames[i - 1].Item1;
            
            // Compute rotation from previous tangent to current tangent
            var axis = Vector3D.CrossProduct(prevTangent, currTangent);
            // A near-zero cross product means consecutive tangents are parallel, and the axis
            // would be undefined.
            var axisMagnitude = axis.Length;
            
            // Defaults to transferring previous basis if no rotation
            if (!(axisMagnitude > 1e-10))
            {
                // Transport: remove any component along current tangent to keep orthogonal component
                var transportOnly = prevNormal - Vector3D.DotProduct(prevNormal, currTangent) * currTangent;
                // If the tangent turned a full 180 degrees, the projection can shrink to near zero
                // and Normalize would then produce NaN.
                transportOnly.Normalize();
                var transportBinormal = Vector3D.CrossProduct(currTangent, transportOnly);
                frames[i] = (transportOnly, transportBinormal);
                continue;
            }
            
            // Track dot product of pre-cross-product unit vectors to get angle
            axis.Normalize();
            var dot = Vector3D.DotProduct(prevTangent, currTangent);
            // Atan2 keeps precision near 0 and 180 degrees, where Acos of the dot product loses
            // accuracy.
            var angle = Math.Atan2(axisMagnitude, dot); // Handles atan domain and precision, better than acos
            
            // Rotate prevNormal around the axis by angle degrees
            // Quaternion handles the math (axis angle rotation, normalization, trig, dot products)
            var rotation = new Quaternion(axis, angle * 180.0 / Math.PI);
            var rotationMatrix = Matrix3D.Identity;
            rotationMatrix.Rotate(rotation);
            
            // Transform the normal by the rotation matrix (full 3D transform)
            var newNormal = rotationMatrix.Transform(prevNormal);

            // Remove any component along the new tangent (maintain orthogonality)
            newNormal -= Vector3D.DotProduct(newNormal, currTangent) * currTangent;
            newNormal.Normalize();

            // Compute binormal as cross product
            var newBinormal = Vector3D.CrossProduct(currTangent, newNormal);
            
            frames[i] = (newNormal, newBinormal);
        }
        
        return frames;
    }
    
    /// <summary>
    /// Finds an arbitrary perpendicular vector to the given vector.
    /// Used to initialize the parallel transport frame.
    /// </summary>
    private static Vector3D FindPerpendicular(Vector3D v)
    {
        Vector3D candidate;
        // Crossing with the axis along v's smallest component keeps the cross product away from
        // zero. For example, (0,0,1) picks X and gives (0,1,0).
        if (Math.Abs(v.X) < Math.Abs(v.Y) && Math.Abs(v.X) < Math.Abs(v.Z))
            candidate = new(1, 0, 0);
        else if (Math.Abs(v.Y) < Math.Abs(v.Z))
            candidate = new(0, 1, 0);
        else
            candidate = new(0, 0, 1);
        
        var perp = Vector3D.CrossProduct(v, candidate);
        perp.Normalize();
        return perp;
    }

    /// <summary>
    /// Pre-calculated trig coefficients for the relative coordinate of a given point, theta (θ), on the radii.
    /// Avoids recomputing them throughout tubing calculation.
    /// </summary>
    private static readonly double[] _crossSectionCos = new double[ThetaDiv];
    private static readonly double[] _crossSectionSin = new double[ThetaDiv];
    private readonly Vector3 _cameraPosition;
    
    /// Number of vertices (angles θ) in each cross-section ring.
    private const int ThetaDiv = 8;

    static CombinedLinesVisual3D()
    {
        // Angles in radians, evenly spaced around the full ring (2π)
        for (var i = 0; i < ThetaDiv; i++)
        {
            // Angles are 45 degrees apart, from 0 up to 315; the first ring vertex lies along
            // "right".
            var theta = 2.0 * Math.PI * i / ThetaDiv;
            _crossSectionCos[i] = Math.Cos(theta);
            _crossSectionSin[i] = Math.Sin(theta);
        }
    }

    /// <summary>
    /// Decimates a path by removing points that deviate from straight lines.
    /// Keeps first and last points always, and keeps midpoints if they deviate
    /// more than epsilon from the straight line between their neighbors.
    /// 
    /// This significantly reduces the number of rings needed for straight/nearly-straight
    /// segments while preserving detail in curved areas.
    /// </summary>
    private static List<Point3D> DecimatePoints(List<Point3D> points, double epsilon = 0.001)
    {
        // The list passed in is returned as is, so a caller changing the result would also change
        // its own input.
        if (points.Count <= 2)
            return points;

        var result = new List<Point3D>(points.Count) { points[0] };

        for (var i = 1; i < points.Count - 1; i++)
        {
            // Distance is measured from the last kept point rather than the previous raw point, so
            // slow drift adds up until it passes epsilon.
            var distance = PointLineDistance(points[i], result[result.Count - 1], points[i + 1]);
            if (distance > epsilon)
                result.Add(points[i]);
        }

        // The last point is always kept, so a decimated path never has fewer than 2 points.
        result.Add(points[points.Count - 1]);
        return result;
    }

    /// <summary>
    /// Calculates the distance from a point to a line segment.
    /// Used by <see cref="DecimatePoints"/> to determine if a point deviates
    /// too much from the straight line between its neighbors.
    /// </summary>
    private static double PointLineDistance(Point3D point, Point3D lineStart, Point3D lineEnd)
    {
        var lineVec = lineEnd - lineStart;
        var pointVec = point - lineStart;

        var lineLenSq = lineVec.LengthSquared;
        // If the segment has zero length, the perpendicular distance is undefined, so the plain
        // distance to the point is used.
        if (lineLenSq < 1e-20)
            return (point - lineStart).Length; // lineStart == lineEnd

        var crossProduct = Vector3D.CrossProduct(lineVec, pointVec);
        // The cross product's size divided by the segment length gives the distance to the
        // infinite line, not to the clamped segment.
        return crossProduct.Length / Math.Sqrt(lineLenSq);
    }
}
