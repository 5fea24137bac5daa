// Stand-in for HelixToolkit.Geometry: builds triangle meshes of boxes, cylinders, cones, spheres, tori, tubes and
// arrows. Front faces wind counter-clockwise seen from outside (the WPF convention); normals point outwards.
using System;
using System.Collections.Generic;
using System.Numerics;

namespace HelixToolkit.Geometry;

/// <summary>
/// Collects the triangles of one mesh; <see cref="ToMesh"/> hands them out.
/// </summary>
public sealed class MeshBuilder
{
    private readonly List<Vector3> _positions = new();
    private readonly List<int> _triangleIndices = new();
    private readonly List<Vector3> _normals;
    private readonly List<Vector2> _textureCoordinates;

    /// <summary>A builder that makes normals and texture coordinates.</summary>
    public MeshBuilder() : this(true, true)
    {
    }

    /// <param name="generateNormals">Whether the mesh gets one normal per position.</param>
    /// <param name="generateTexCoords">Whether the mesh gets one texture coordinate per position.</param>
    /// <param name="tangentSpace">Tangents are not made by this builder; the flag is accepted and ignored.</param>
    public MeshBuilder(bool generateNormals, bool generateTexCoords, bool tangentSpace = false)
    {
        _normals = generateNormals ? new List<Vector3>() : null;
        _textureCoordinates = generateTexCoords ? new List<Vector2>() : null;
    }

    public IList<Vector3> Positions => _positions;

    public IList<int> TriangleIndices => _triangleIndices;

    /// <summary>
    /// An axis-aligned box with the given center and edge lengths along X, Y and Z (each face its own four corners,
    /// so the normals are flat).
    /// </summary>
    public void AddBox(Vector3 center, float xlength, float ylength, float zlength)
    {
        float x0 = center.X - xlength / 2, x1 = center.X + xlength / 2;
        float y0 = center.Y - ylength / 2, y1 = center.Y + ylength / 2;
        float z0 = center.Z - zlength / 2, z1 = center.Z + zlength / 2;
        AddQuad(new(x1, y0, z0), new(x1, y1, z0), new(x1, y1, z1), new(x1, y0, z1)); // +X
        AddQuad(new(x0, y1, z0), new(x0, y0, z0), new(x0, y0, z1), new(x0, y1, z1)); // -X
        AddQuad(new(x1, y1, z0), new(x0, y1, z0), new(x0, y1, z1), new(x1, y1, z1)); // +Y
        AddQuad(new(x0, y0, z0), new(x1, y0, z0), new(x1, y0, z1), new(x0, y0, z1)); // -Y
        AddQuad(new(x0, y0, z1), new(x1, y0, z1), new(x1, y1, z1), new(x0, y1, z1)); // +Z
        AddQuad(new(x0, y1, z0), new(x1, y1, z0), new(x1, y0, z0), new(x0, y0, z0)); // -Z
    }

    /// <summary>
    /// A quad p0-p1-p2-p3 (counter-clockwise seen from its front) as two triangles.
    /// </summary>
    public void AddQuad(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
    {
        var normal = SafeNormalize(Vector3.Cross(p1 - p0, p3 - p0));
        int i0 = AddVertex(p0, normal, new Vector2(0, 1));
        AddVertex(p1, normal, new Vector2(1, 1));
        AddVertex(p2, normal, new Vector2(1, 0));
        AddVertex(p3, normal, new Vector2(0, 0));
        AddTriangleIndices(i0, i0 + 1, i0 + 2);
        AddTriangleIndices(i0, i0 + 2, i0 + 3);
    }

    /// <summary>
    /// A cylinder from p1 to p2 with the given diameter, closed at both ends unless told otherwise.
    /// </summary>
    public void AddCylinder(Vector3 p1, Vector3 p2, float diameter, int thetaDiv = 32, bool cap1 = true, bool cap2 = true)
    {
        var axis = p2 - p1;
        float length = axis.Length();
        if (length <= 0)
        {
            return;
        }
        AddFrustum(p1, axis / length, length, diameter / 2, diameter / 2, thetaDiv, cap1, cap2);
    }

    /// <summary>
    /// A cone (or truncated cone) standing on <paramref name="origin"/> along <paramref name="direction"/>: base radius
    /// at the origin, top radius at <paramref name="height"/> along the direction.
    /// </summary>
    public void AddCone(Vector3 origin, Vector3 direction, float baseRadius, float topRadius, float height, bool baseCap, bool topCap, int thetaDiv)
    {
        float length = direction.Length();
        if (length <= 0 || height <= 0)
        {
            return;
        }
        AddFrustum(origin, direction / length, height, baseRadius, topRadius, thetaDiv, baseCap, topCap);
    }

    /// <summary>
    /// An arrow from point1 to point2: a shaft of the given diameter and a cone head twice as wide and
    /// <paramref name="headLength"/> diameters long (shortened to the arrow's length when it is shorter).
    /// </summary>
    public void AddArrow(Vector3 point1, Vector3 point2, float diameter, float headLength = 3, int thetaDiv = 18)
    {
        var dir = point2 - point1;
        float length = dir.Length();
        if (length <= 0)
        {
            return;
        }
        var axis = dir / length;
        float head = Math.Min(diameter * headLength, length);
        float shaft = length - head;
        if (shaft > 0)
        {
            AddFrustum(point1, axis, shaft, diameter / 2, diameter / 2, thetaDiv, true, false);
        }
        AddFrustum(point1 + axis * shaft, axis, head, diameter, 0, thetaDiv, true, false);
    }

    /// <summary>
    /// A sphere; theta runs around the Z axis, phi from +Z to -Z.
    /// </summary>
    public void AddSphere(Vector3 center, float radius = 1, int thetaDiv = 32, int phiDiv = 32)
    {
        thetaDiv = Math.Max(thetaDiv, 3);
        phiDiv = Math.Max(phiDiv, 2);
        int start = _positions.Count;
        for (int j = 0; j <= phiDiv; j++)
        {
            double phi = Math.PI * j / phiDiv;
            for (int i = 0; i <= thetaDiv; i++)
            {
                double theta = 2 * Math.PI * i / thetaDiv;
                var n = new Vector3((float)(Math.Sin(phi) * Math.Cos(theta)), (float)(Math.Sin(phi) * Math.Sin(theta)), (float)Math.Cos(phi));
                AddVertex(center + n * radius, n, new Vector2((float)i / thetaDiv, (float)j / phiDiv));
            }
        }
        AddGrid(start, phiDiv, thetaDiv);
    }

    /// <summary>
    /// A torus around the Z axis through the origin: <paramref name="torusDiameter"/> is the diameter of the ring's
    /// centre line, <paramref name="tubeDiameter"/> that of the tube.
    /// </summary>
    public void AddTorus(float torusDiameter, float tubeDiameter, int thetaDiv = 36, int phiDiv = 24)
    {
        thetaDiv = Math.Max(thetaDiv, 3);
        phiDiv = Math.Max(phiDiv, 3);
        double ringRadius = torusDiameter / 2.0, tubeRadius = tubeDiameter / 2.0;
        int start = _positions.Count;
        for (int i = 0; i <= thetaDiv; i++)
        {
            double theta = 2 * Math.PI * i / thetaDiv;
            for (int j = 0; j <= phiDiv; j++)
            {
                double phi = 2 * Math.PI * j / phiDiv;
                var n = new Vector3((float)(Math.Cos(phi) * Math.Cos(theta)), (float)(Math.Cos(phi) * Math.Sin(theta)), (float)Math.Sin(phi));
                double r = ringRadius + tubeRadius * Math.Cos(phi);
                var p = new Vector3((float)(r * Math.Cos(theta)), (float)(r * Math.Sin(theta)), (float)(tubeRadius * Math.Sin(phi)));
                AddVertex(p, n, new Vector2((float)i / thetaDiv, (float)j / phiDiv));
            }
        }
        AddGrid(start, thetaDiv, phiDiv);
    }

    /// <summary>
    /// A tube of the given diameter along a path (open at its ends); a closed tube also joins the last point to the
    /// first. Repeated points are skipped.
    /// </summary>
    public void AddTube(IList<Vector3> path, float diameter, int thetaDiv, bool isTubeClosed)
    {
        thetaDiv = Math.Max(thetaDiv, 3);
        var points = new List<Vector3>();
        foreach (var p in path)
        {
            if (points.Count == 0 || Vector3.DistanceSquared(points[^1], p) > 0)
            {
                points.Add(p);
            }
        }
        if (isTubeClosed && points.Count > 2 && points[0] == points[^1])
        {
            points.RemoveAt(points.Count - 1);
        }
        if (points.Count < 2)
        {
            return;
        }

        float radius = diameter / 2;
        int n = points.Count;
        int rings = isTubeClosed ? n + 1 : n;
        int start = _positions.Count;
        Vector3 u = default;
        for (int k = 0; k < rings; k++)
        {
            int index = k % n;
            Vector3 prev = index > 0 ? points[index - 1] : (isTubeClosed ? points[n - 1] : points[index]);
            Vector3 next = index < n - 1 ? points[index + 1] : (isTubeClosed ? points[0] : points[index]);
            var tangent = SafeNormalize(next - prev);
            // The section frame is carried along the path (projected onto each new section plane) so the tube does
            // not twist.
            u = k == 0 ? AnyPerpendicular(tangent) : SafeNormalize(u - tangent * Vector3.Dot(u, tangent));
            if (u == Vector3.Zero)
            {
                u = AnyPerpendicular(tangent);
            }
            var v = Vector3.Cross(tangent, u);
            for (int i = 0; i <= thetaDiv; i++)
            {
                double theta = 2 * Math.PI * i / thetaDiv;
                var dir = u * (float)Math.Cos(theta) + v * (float)Math.Sin(theta);
                AddVertex(points[index] + dir * radius, dir, new Vector2((float)i / thetaDiv, (float)k / (rings - 1)));
            }
        }
        // Rings run along the tangent, so the grid's rows wind the other way round than a sphere's.
        AddGrid(start, rings - 1, thetaDiv, flip: true);
    }

    /// <summary>The mesh built so far.</summary>
    public MeshGeometry3D ToMesh()
    {
        return new MeshGeometry3D
        {
            Positions = new List<Vector3>(_positions),
            TriangleIndices = new List<int>(_triangleIndices),
            Normals = _normals != null ? new List<Vector3>(_normals) : null,
            TextureCoordinates = _textureCoordinates != null ? new List<Vector2>(_textureCoordinates) : null
        };
    }

    private void AddFrustum(Vector3 origin, Vector3 axis, float length, float radius0, float radius1, int thetaDiv, bool cap0, bool cap1)
    {
        thetaDiv = Math.Max(thetaDiv, 3);
        var u = AnyPerpendicular(axis);
        var v = Vector3.Cross(axis, u);
        var top = origin + axis * length;
        int start = _positions.Count;
        for (int i = 0; i <= thetaDiv; i++)
        {
            double theta = 2 * Math.PI * i / thetaDiv;
            var dir = u * (float)Math.Cos(theta) + v * (float)Math.Sin(theta);
            // Perpendicular to the slanted side: the radial direction tilted by the change of radius.
            var normal = SafeNormalize(dir * length - axis * (radius1 - radius0));
            AddVertex(origin + dir * radius0, normal, new Vector2((float)i / thetaDiv, 1));
            AddVertex(top + dir * radius1, normal, new Vector2((float)i / thetaDiv, 0));
        }
        for (int i = 0; i < thetaDiv; i++)
        {
            int b0 = start + 2 * i, t0 = b0 + 1, b1 = b0 + 2, t1 = b0 + 3;
            AddTriangleIndices(b0, b1, t1);
            AddTriangleIndices(b0, t1, t0);
        }
        if (cap0 && radius0 > 0)
        {
            AddDisc(origin, -axis, u, v, radius0, thetaDiv, true);
        }
        if (cap1 && radius1 > 0)
        {
            AddDisc(top, axis, u, v, radius1, thetaDiv, false);
        }
    }

    private void AddDisc(Vector3 center, Vector3 normal, Vector3 u, Vector3 v, float radius, int thetaDiv, bool reversed)
    {
        int c = AddVertex(center, normal, new Vector2(0.5f, 0.5f));
        for (int i = 0; i <= thetaDiv; i++)
        {
            double theta = 2 * Math.PI * i / thetaDiv;
            float cos = (float)Math.Cos(theta), sin = (float)Math.Sin(theta);
            AddVertex(center + (u * cos + v * sin) * radius, normal, new Vector2(0.5f + 0.5f * cos, 0.5f + 0.5f * sin));
        }
        for (int i = 0; i < thetaDiv; i++)
        {
            if (reversed)
            {
                AddTriangleIndices(c, c + 2 + i, c + 1 + i);
            }
            else
            {
                AddTriangleIndices(c, c + 1 + i, c + 2 + i);
            }
        }
    }

    /// <summary>Triangles of a (rows + 1) x (columns + 1) vertex grid laid out row by row.</summary>
    private void AddGrid(int start, int rows, int columns, bool flip = false)
    {
        int stride = columns + 1;
        for (int r = 0; r < rows; r++)
        {
            for (int c = 0; c < columns; c++)
            {
                int a = start + r * stride + c, b = a + stride, d = a + 1, e = b + 1;
                if (flip)
                {
                    AddTriangleIndices(a, d, e);
                    AddTriangleIndices(a, e, b);
                }
                else
                {
                    AddTriangleIndices(a, b, e);
                    AddTriangleIndices(a, e, d);
                }
            }
        }
    }

    private int AddVertex(Vector3 position, Vector3 normal, Vector2 textureCoordinate)
    {
        _positions.Add(position);
        _normals?.Add(normal);
        _textureCoordinates?.Add(textureCoordinate);
        return _positions.Count - 1;
    }

    private void AddTriangleIndices(int i0, int i1, int i2)
    {
        _triangleIndices.Add(i0);
        _triangleIndices.Add(i1);
        _triangleIndices.Add(i2);
    }

    private static Vector3 AnyPerpendicular(Vector3 axis)
    {
        var other = Math.Abs(axis.X) < 0.9f ? Vector3.UnitX : Vector3.UnitY;
        return SafeNormalize(Vector3.Cross(other, axis));
    }

    private static Vector3 SafeNormalize(Vector3 v)
    {
        float length = v.Length();
        return length > 0 ? v / length : Vector3.Zero;
    }
}
