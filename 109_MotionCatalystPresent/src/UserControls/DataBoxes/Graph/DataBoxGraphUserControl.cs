using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls.DataBoxes.Graph
{
    /// <summary>
    /// The graph of a data box: the series filter, the rescale button and the plate layout over the background (scale and
    /// grid), the data series and the chart (DataBoxGraphUserControl.xaml).
    /// </summary>
    public sealed partial class DataBoxGraphUserControl : UserControl
    {
        public DataBoxGraphUserControl()
        {
            InitializeComponent();
        }
    }
}
