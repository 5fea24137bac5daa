using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls.DataBoxes.Graph
{
    /// <summary>
    /// The graph of a data box: the background (scale and grid) with the data series drawn over it.
    /// </summary>
    public sealed class DataBoxGraphUserControl : UserControl
    {
        public DataBoxGraphUserControl()
        {
            var layoutRoot = new Grid();
            layoutRoot.Children.Add(new GraphBackgroundVisualHost());
            layoutRoot.Children.Add(new GraphVisualHost());
            Content = layoutRoot;
        }
    }
}
