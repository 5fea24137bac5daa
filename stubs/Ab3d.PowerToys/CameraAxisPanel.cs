// Stand-in for Ab3d.PowerToys (commercial 3D controls): a plain panel that lists the three axes it was given,
// each label in its colour; it does not turn with the camera.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Ab3d.Cameras;

namespace Ab3d.Controls
{
    public class CameraAxisPanel : UserControl
    {
        public static readonly DependencyProperty TargetCameraProperty = DependencyProperty.Register(
            "TargetCamera", typeof(TargetPositionCamera), typeof(CameraAxisPanel), new PropertyMetadata(null));

        private readonly StackPanel _labels = new StackPanel();

        public CameraAxisPanel()
        {
            Content = _labels;
            CustomizeAxes(new Vector3D(1, 0, 0), "X", Colors.Red, new Vector3D(0, 1, 0), "Y", Colors.Green, new Vector3D(0, 0, 1), "Z", Colors.Blue);
        }

        /// <summary>The camera whose view the axes follow.</summary>
        public TargetPositionCamera TargetCamera
        {
            get { return (TargetPositionCamera)GetValue(TargetCameraProperty); }
            set { SetValue(TargetCameraProperty, value); }
        }

        /// <summary>
        /// Sets the label and colour of the three axes (the directions matter only to a panel that turns with the camera).
        /// </summary>
        public void CustomizeAxes(Vector3D xAxisVector, string xAxisText, Color xAxisColor,
                                  Vector3D yAxisVector, string yAxisText, Color yAxisColor,
                                  Vector3D zAxisVector, string zAxisText, Color zAxisColor)
        {
            _labels.Children.Clear();
            _labels.Children.Add(new TextBlock { Text = xAxisText, Foreground = new SolidColorBrush(xAxisColor) });
            _labels.Children.Add(new TextBlock { Text = yAxisText, Foreground = new SolidColorBrush(yAxisColor) });
            _labels.Children.Add(new TextBlock { Text = zAxisText, Foreground = new SolidColorBrush(zAxisColor) });
        }
    }
}
