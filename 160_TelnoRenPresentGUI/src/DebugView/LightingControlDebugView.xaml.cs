/*
 * WPF user control whose constructor just builds the visual tree declared in XAML.
 */
using System.Windows.Controls;

namespace TelnoRen.Present.GUI.DebugView
{
    public partial class LightingControlDebugView : UserControl
    {
        public LightingControlDebugView()
        {
            InitializeComponent();
        }
    }
}
