/*
 * Window code-behind: constructing it loads the layout and controls declared in the window's XAML.
 */
using System.Windows;
using TelnoRen.Common;

namespace TelnoRen.Present.GUI.DebugView
{
    public partial class DebugViewerWindow 
    {
        public DebugViewerWindow()
        {
            InitializeComponent();
        }
    }
}
