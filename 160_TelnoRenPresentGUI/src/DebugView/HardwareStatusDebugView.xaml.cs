using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TelnoRen.ViewModel.Interfaces;


namespace TelnoRen.Present.GUI.DebugView
{
    /// <summary>
    /// This control represents an object which displays debug info about hardware
    /// </summary>
    public partial class HardwareStatusDebugView : UserControl
    {
        public HardwareStatusDebugView()
        {
            // Builds the view from its XAML; named elements are unset before this call.
            InitializeComponent();
        }
    }
}
