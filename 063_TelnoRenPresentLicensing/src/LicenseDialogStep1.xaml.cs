/*
 * Code-behind for the first licensing step, which only loads its XAML layout and adds no behaviour
 * of its own.
 */
namespace TelnoRen.Present.Licensing
{
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using TelnoRen.ViewModel.Licensing;

/// <summary>
/// Interaction logic for LicenseDialogStep1.xaml
/// </summary>
public partial class LicenseDialogStep1 : UserControl
{
    public LicenseDialogStep1()
    {
        InitializeComponent();
    }
}
}
