/*
 * Code-behind for the create-or-edit test set view; its constructor only loads the XAML layout.
 */
#region Imports
using System.Windows.Controls;
#endregion


namespace MotionCatalyst.Present.UserControls.Assessment
{
        public sealed partial class CreateOrEditTestSetControl : UserControl
        {
                public CreateOrEditTestSetControl ()
                {
                        InitializeComponent ();
                }
        }
}
