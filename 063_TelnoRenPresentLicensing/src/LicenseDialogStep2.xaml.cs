/*
 * Code-behind for the second licensing step. It lets the user pick a single .lic file in an open
 * dialog that starts on the desktop. It then hands the chosen path to the step's view model, which
 * it takes from the DataContext once the control has loaded.
 */
namespace TelnoRen.Present.Licensing
{
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using Ookii.Dialogs.Wpf;

using TelnoRen.ViewModel.Licensing;

/// <summary>
/// Interaction logic for LicenseDialogStep2.xaml
/// </summary>
public partial class LicenseDialogStep2 : UserControl
{
    private LicenseDialogStep2VM vm;

    public LicenseDialogStep2()
    {
        InitializeComponent();

        this.Loaded         += this.LicenseDialogStep2_Loaded;
        this.BrowseButton.Click += this.BrowseClick;
    }
    
    private void LicenseDialogStep2_Loaded(object sender, RoutedEventArgs e)
    {
        // The view model is read on Loaded, not in the constructor. If the DataContext is not a
        // LicenseDialogStep2VM, this stays null and Browse does nothing.
        this.vm = this.DataContext as LicenseDialogStep2VM;
    }

    private void BrowseClick(object sender, RoutedEventArgs e)
    {
        if(this.vm != null)
        {
            var openFileDialog = new VistaOpenFileDialog
            {
                Filter                = "License Files (*.lic)|*.lic",
                Multiselect           = false,
                InitialDirectory      = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
            };
            
            bool? res = openFileDialog.ShowDialog(Application.Current.MainWindow);
            // A null or false result means the dialog was cancelled, so the view model keeps its
            // previous path.
            if (res.HasValue && res.Value)
            {
                this.vm.UserSelectedLicenseFile    = openFileDialog.FileName;
            }
        }
    }
}
}
