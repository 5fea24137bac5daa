/*
 * Code-behind for a WPF window that takes its data context as an add-club view model once it has
 * loaded, and closes when either the OK or the Cancel button is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using TelnoRen.ViewModel.Dialogs;

namespace TelnoRen.Present.Views.Dialogs
{
    public partial class ClubsDialog : Window
    {
        AddClubDialogVM vm = null;   

        public ClubsDialog()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(ClubsDialog_Loaded);
        }

          
        void ClubsDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // This is a hard cast, so a data context of any other type throws here.
            vm = (AddClubDialogVM)this.DataContext;
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }  
    }

}
