// Stand-in for Ab3d.PowerToys (commercial 3D controls): the camera that looks at a target position; a plain
// element with no members the callers use.
using System.Windows;

namespace Ab3d.Cameras
{
    public class TargetPositionCamera : FrameworkElement
    {
    }
}
