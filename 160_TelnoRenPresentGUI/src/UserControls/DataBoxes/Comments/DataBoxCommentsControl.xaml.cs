/*
 * Connects a comments box to a view model typed as IDataBoxCommentsVM, which is looked up from
 * DataContext on every event. Keyboard focus entering the control marks the view model as
 * interacting. Focus leaving clears that flag and saves. The mouse leaving the control also
 * triggers a save.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes.Comments
{
    public partial class DataBoxCommentsControl : UserControl
    {
        public DataBoxCommentsControl()
        {
            InitializeComponent();
            this.MouseLeave += CommentsBoxMouseLeave;
            this.MouseEnter += CommentsBoxMouseEnter;
        }

        void CommentsBoxMouseEnter(object sender, MouseEventArgs e)
        {
        }

        void CommentsBoxMouseLeave(object sender, MouseEventArgs e)
        {
            // If DataContext is null or is not an IDataBoxCommentsVM, the cast gives null and
            // nothing is saved.
            var dvm = this.DataContext as IDataBoxCommentsVM;
            if (dvm != null)
            {
                dvm.Save();
            }
        }

        /// <summary>
        /// Preview focus events tunnel from the root down, so this also runs when focus moves into
        /// any child element of the control, such as a text box.
        /// </summary>
        private void HandlePreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var dvm = this.DataContext as IDataBoxCommentsVM;
            if (dvm != null)
            {
                dvm.Interacting = true;
            }
        }

        private void HandlePreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var dvm = this.DataContext as IDataBoxCommentsVM;
            if (dvm != null)
            {
                // Interacting is cleared before Save, so the save runs with the view model no
                // longer marked as in use.
                dvm.Interacting = false;
                dvm.Save();
            }
        }
    }
}
