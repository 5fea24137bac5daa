/*
 * Code-behind for the third licensing step, which only loads its XAML layout and has no logic of
 * its own.
 */
namespace TelnoRen.Present.Licensing
{
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using TelnoRen.ViewModel.Licensing;

/// <summary>
/// Interaction logic for LicenseDialogStep3.xaml
/// </summary>
public partial class LicenseDialogStep3 : UserControl
{
    public LicenseDialogStep3()
    {
        InitializeComponent();
    }
}
}
