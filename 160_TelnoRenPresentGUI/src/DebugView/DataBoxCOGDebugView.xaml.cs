/*
 * Code-behind for a debug view whose constructor builds the view from its XAML markup.
 */
using TelnoRen.Common;

namespace TelnoRen.Present.GUI.DebugView
{
	public partial class DataBoxCOGDebugView
	{
        public DataBoxCOGDebugView()
        {
            InitializeComponent();
        }
	}
}
