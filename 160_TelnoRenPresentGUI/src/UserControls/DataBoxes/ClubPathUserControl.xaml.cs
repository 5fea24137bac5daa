/*
 * Constructs a WPF user control and loads its layout from the paired XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using TelnoRen.Model;
using TelnoRen.Model.StanceData;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.ViewModelParts.CommonViewModelParts;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes
{
    public partial class ClubPathUserControl : UserControl
    {
        public ClubPathUserControl()
        {
            // This must run first, because the elements defined in the XAML exist only after this
            // call.
            InitializeComponent();
        }
    }
}
