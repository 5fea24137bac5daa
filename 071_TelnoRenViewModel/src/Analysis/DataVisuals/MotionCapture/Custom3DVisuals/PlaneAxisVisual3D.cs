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

            // Only the line Content models are grouped into this visual; the LinesVisual3D objects
            // themselves are never added as children.
            Model3DGroup axisGroup = new Model3DGroup();
            axisGroup.Children.Add(_xAxisLine.Content);
            axisGroup.Children.Add(_yAxisLine.Content);
            axisGroup.Children.Add(_zAxisLine.Content);

            Content = axisGroup;
        }
    }
}
