/*
 * Code-behind for the add-club dialog; it only loads the XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using TelnoRen.Model.State;

namespace TelnoRen.Present.GUI.Dialogs
{
    public partial class AddClubDialog
    {
        public AddClubDialog()
        {
            InitializeComponent();
        }
    }
}
