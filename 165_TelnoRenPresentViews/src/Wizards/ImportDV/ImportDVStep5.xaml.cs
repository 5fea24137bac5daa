/*
 * Code-behind for the fifth DV import wizard step; it only loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace TelnoRen.Present.Views.Wizards.ImportDV
{
    public partial class ImportDVStep5 : UserControl
    {
        public ImportDVStep5()
        {
            InitializeComponent();
        }        
    }
}
