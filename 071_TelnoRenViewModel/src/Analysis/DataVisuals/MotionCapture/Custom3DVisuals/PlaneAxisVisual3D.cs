namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals {
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;

    /// <summary>
    /// Displays visual axis lines (X=red, Y=green, Z=blue) for plane alignment reference.
    /// </summary>
    public sealed class PlaneAxisVisual3D : ModelVisual3D {
        /// <summary>
        /// Line thickness for all three axes, in the units HelixToolkit uses for LinesVisual3D.
        /// </summary>
        private const double Thickness = 0.005;

        private readonly HelixToolkit.Wpf.LinesVisual3D _xAxisLine;
        private readonly HelixToolkit.Wpf.LinesVisual3D _yAxisLine;
        private readonly HelixToolkit.Wpf.LinesVisual3D _zAxisLine;

        public PlaneAxisVisual3D() {
            // Each axis runs from -10 to 10 through the origin along its own direction.
            _xAxisLine = new HelixToolkit.Wpf.LinesVisual3D {
                Color = Colors.Red,
                Points = new Point3DCollection { new Point3D(-10, 0, 0), new Point3D(10, 0, 0) },
                Thickness = Thickness
            };
            _yAxisLine = new HelixToolkit.Wpf.LinesVisual3D {
                Color = Colors.Green,
                Points = new Point3DCollection { new Point3D(0, -10, 0), new Point3D(0, 10, 0) },
                Thickness = Thickness
            };
            _zAxisLine = new HelixToolkit.Wpf.LinesVisual3D {
                Color = Colors.Blue,
                Points = new Point3DCollection { new Point3D(0, 0, -10), new Point3D(0, 0, 10) },
                Thickness = Thickness
            };

            // The LinesVisual3D objects are added as children, so they attach to the viewport and
            // generate their screen-space line geometry.
            Children.Add(_xAxisLine);
            Children.Add(_yAxisLine);
            Children.Add(_zAxisLine);
        }
    }
}
