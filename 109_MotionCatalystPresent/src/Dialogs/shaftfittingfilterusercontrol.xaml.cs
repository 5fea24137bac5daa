/*
 * A partial control class whose code-behind only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using TelnoRen.ViewModel.Interfaces;

namespace MotionCatalyst.Present.Dialogs
{
    public sealed partial class ShaftFittingFilterUserControl
    {
        public ShaftFittingFilterUserControl()
        {
            this.InitializeComponent();
        }
    }
}
