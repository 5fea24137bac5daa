/*
 * Code-behind for the activity selection view; the constructor only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls.Assessment
{
        public sealed partial class SelectActivityControl : UserControl
        {
                public SelectActivityControl ()
                {
                        InitializeComponent ();
                }
        }
}
