// Stand-in for HelixToolkit.Wpf: conversions between WPF 3D types and the single-precision HelixToolkit.Geometry
// types that MeshBuilder works in.
using System.Numerics;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf;

public static class MeshGeometryExtensions
{
    /// <summary>
    /// A WPF mesh with the positions, triangle indices and (when the mesh has them) normals and texture coordinates
    /// of <paramref name="mesh"/>; frozen unless told otherwise.
    /// </summary>
    public static MeshGeometry3D ToWndMeshGeometry3D(this HelixToolkit.Geometry.MeshGeometry3D mesh, bool freeze = true)
    {
        var result = new MeshGeometry3D();
        var positions = new Point3DCollection(mesh.Positions.Count);
        foreach (var p in mesh.Positions)
        {
            positions.Add(new Point3D(p.X, p.Y, p.Z));
        }
        result.Positions = positions;
        result.TriangleIndices = new Int32Collection(mesh.TriangleIndices);
        if (mesh.Normals != null)
        {
            var normals = new Vector3DCollection(mesh.Normals.Count);
            foreach (var n in mesh.Normals)
            {
                normals.Add(new Vector3D(n.X, n.Y, n.Z));
            }
            result.Normals = normals;
        }
        if (mesh.TextureCoordinates != null)
        {
            var coordinates = new PointCollection(mesh.TextureCoordinates.Count);
            foreach (var t in mesh.TextureCoordinates)
            {
                coordinates.Add(new Point(t.X, t.Y));
            }
            result.TextureCoordinates = coordinates;
        }
        if (freeze)
        {
            result.Freeze();
        }
        return result;
    }

    public static Vector3 ToVector3(this Point3D point) => new((float)point.X, (float)point.Y, (float)point.Z);

    public static Vector3 ToVector3(this Vector3D vector) => new((float)vector.X, (float)vector.Y, (float)vector.Z);
}
