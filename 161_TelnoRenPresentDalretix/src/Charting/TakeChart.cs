using System.Windows.Controls;

namespace TelnoRen.Present.Dalretix.Charting
{
    /// <summary>
    /// One chart cell of the graph viewer grid; the viewer places nine of them.
    /// </summary>
    public class TakeChart : UserControl
    {
    }
}
