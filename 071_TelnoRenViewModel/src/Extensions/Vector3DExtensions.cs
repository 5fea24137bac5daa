/*
 * Converts three-component vectors between the domain, utility and WPF Media3D types by copying X,
 * Y and Z. The two Adapt overloads are inverses of each other, and the utility vector can become
 * either a WPF point or a WPF vector.
 */
namespace TelnoRen.ViewModel.Extensions
{
  public static class Vector3DExtensions
  {
    public static global::System.Windows.Media.Media3D.Vector3D Adapt(this global::MelraLin.MotionCatalyst.DomainModel.Types.Vector3D p) =>
      new global::System.Windows.Media.Media3D.Vector3D(p.X, p.Y, p.Z);

    public static global::MelraLin.MotionCatalyst.DomainModel.Types.Vector3D Adapt(this global::System.Windows.Media.Media3D.Vector3D p) =>
      new global::MelraLin.MotionCatalyst.DomainModel.Types.Vector3D(p.X, p.Y, p.Z);

    public static global::System.Windows.Media.Media3D.Point3D ToPoint3D(this global::MelraLin.Utils.Types.Vector3 p) =>
      new global::System.Windows.Media.Media3D.Point3D(p.X, p.Y, p.Z);

    public static global::System.Windows.Media.Media3D.Vector3D ToVector3D(this global::MelraLin.Utils.Types.Vector3 p) =>
      new global::System.Windows.Media.Media3D.Vector3D(p.X, p.Y, p.Z);
  }
}
