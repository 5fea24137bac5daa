/*
 * Draws a black sphere of radius 0.05 at the origin, using a coarse tessellation of 10 theta by 6
 * phi divisions.
 */
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals
{
    /// <summary>
    /// Small sphere marking the plane origin.
    /// </summary>
    public sealed class PlaneCenterVisual3D : SphereVisual3D
    {
        public PlaneCenterVisual3D()
        {
            ThetaDiv = 10;
            PhiDiv = 6;
            Center = new Point3D(0, 0, 0);
            Radius = 0.05;
            
            Material = new DiffuseMaterial(Brushes.Black);
        }
    }
}
