using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace TelnoRen.Present.GUI.UserControls
{
    public partial class ResourceTestControl : UserControl
    {
        public ResourceTestControl()
        {
            // Builds the empty LayoutRoot grid declared in the markup.
            InitializeComponent();
        }
    }
}
