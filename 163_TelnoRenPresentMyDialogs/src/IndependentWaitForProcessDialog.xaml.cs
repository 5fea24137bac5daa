/*
 * Code-behind for a wait dialog that only loads its XAML and has no logic of its own.
 */
using System.Windows;
namespace TelnoRen.Present.MyDialogs
{
    /// <summary>
    /// Interaction logic for IndependentWaitForProcessDialog.xaml
    /// </summary>
    public partial class IndependentWaitForProcessDialog
    {
        public IndependentWaitForProcessDialog()
        {
            InitializeComponent();
        }
    }
}
