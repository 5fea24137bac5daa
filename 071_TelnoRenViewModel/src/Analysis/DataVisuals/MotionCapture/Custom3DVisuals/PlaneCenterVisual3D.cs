namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals {
    using System.Windows.Media;
    using System.Windows.Media.Media3D;

    /// <summary>
    /// 3D sphere marker at the plane alignment center origin.
    /// </summary>
    public sealed class PlaneCenterVisual3D : HelixToolkit.Wpf.SphereVisual3D {
        public PlaneCenterVisual3D() {
            // Low tessellation keeps the small marker cheap; Radius 0.05 is ten times the axis
            // line thickness.
            ThetaDiv = 10;
            PhiDiv = 6;
            Center = new Point3D(0, 0, 0);
            Radius = 0.05;
            Material = new DiffuseMaterial(Brushes.Black);
        }
    }
}
