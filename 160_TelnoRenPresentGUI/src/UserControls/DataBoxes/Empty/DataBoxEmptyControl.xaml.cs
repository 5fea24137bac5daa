using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using TelnoRen.Utilities.Math;
using TelnoRen.Utilities.Sampling;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes.Empty
{
    public partial class DataBoxEmptyControl : UserControl
    {
        public DataBoxEmptyControl()
        {
            // Builds the nested graph grids and the info label declared in markup.
            InitializeComponent();
        }
    }
}
