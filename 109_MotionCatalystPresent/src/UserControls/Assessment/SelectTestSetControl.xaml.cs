/*
 * Code-behind for the test set selection view; its constructor only loads the XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls.Assessment
{
        public sealed partial class SelectTestSetControl : UserControl
        {
                public SelectTestSetControl ()
                {
                        InitializeComponent ();
                }
        }
}
