/*
 * Code-behind for the recording view, whose constructor only loads the layout defined in XAML.
 */
using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls.Assessment
{
        public sealed partial class RecordingControl : UserControl
        {
                public RecordingControl ()
                {
                        InitializeComponent ();
                }
        }
}
