/*
 * Code-behind for the first DV import wizard step; it only loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace TelnoRen.Present.Views.Wizards.ImportDV
{

    public partial class ImportDVStep1 : UserControl
    {
        public ImportDVStep1()
        {
            InitializeComponent();            
        }
    }
}
