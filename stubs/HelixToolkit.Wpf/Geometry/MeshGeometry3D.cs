// Stand-in for HelixToolkit.Geometry: a triangle mesh in single-precision coordinates, as MeshBuilder.ToMesh returns it.
using System.Collections.Generic;
using System.Numerics;

namespace HelixToolkit.Geometry;

/// <summary>
/// A triangle mesh: positions, three indices per triangle, and (when built with them) one normal and one
/// texture coordinate per position.
/// </summary>
public sealed class MeshGeometry3D
{
    public IList<Vector3> Positions { get; set; } = new List<Vector3>();

    public IList<int> TriangleIndices { get; set; } = new List<int>();

    /// <summary>Null when the mesh was built without normals.</summary>
    public IList<Vector3> Normals { get; set; }

    /// <summary>Null when the mesh was built without texture coordinates.</summary>
    public IList<Vector2> TextureCoordinates { get; set; }
}
