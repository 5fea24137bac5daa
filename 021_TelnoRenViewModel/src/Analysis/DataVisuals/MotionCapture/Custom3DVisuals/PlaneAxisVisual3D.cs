using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals
{
    /// <summary>
    /// Three perpendicular colored lines through the origin representing the X, Y and Z axes.
    /// </summary>
    public sealed class PlaneAxisVisual3D : ModelVisual3D
    {
        /// <summary>
        /// The thickness is in screen units for LinesVisual3D, not model units.
        /// </summary>
        private const double Thickness = 0.005; // Adjust thickness as needed
        private readonly LinesVisual3D _xAxisLine;
        private readonly LinesVisual3D _yAxisLine;
        private readonly LinesVisual3D _zAxisLine;
        
        public PlaneAxisVisual3D()
        {
            // Each axis runs from -10 to 10 through the origin, a fixed length independent of the
            // plane's size.
            _xAxisLine = new LinesVisual3D
            {
                Color = Colors.Red,
                Points = new Point3DCollection
                {
                    new Point3D(-10, 0, 0), new Point3D(10, 0, 0)
                },
                Thickness = Thickness
            };

            _yAxisLine = new LinesVisual3D
            {
                Color = Colors.Green,
                Points = new Point3DCollection
                {
                    new Point3D(0, -10, 0), new Point3D(0, 10, 0)
                },
                Thickness = Thickness
            };

            _zAxisLine = new LinesVisual3D
            {
                Color = Colors.Blue,
                Points = new Point3DCollection
                {
                    new Point3D(0, 0, -10), new Point3D(0, 0, 10)
                },
                Thickness = Thickness
            };

            // Model group for this visual's own content
            var group = new Model3DGroup();
            // The LinesVisual3D instances are added as children so they attach to the viewport
            // and generate their screen-space line geometry.
            Children.Add(_xAxisLine);
            Children.Add(_yAxisLine);
            Children.Add(_zAxisLine);

            Content = group;
        }
    }
}
