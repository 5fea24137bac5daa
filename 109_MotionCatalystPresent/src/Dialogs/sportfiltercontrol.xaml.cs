/*
 * Only loads the control's XAML-defined content, with no code-behind logic.
 */
using System.Windows;
using System.Windows.Controls;
using TelnoRen.ViewModel.Interfaces;

namespace MotionCatalyst.Present.Dialogs
{
    public sealed partial class SportFilterControl
    {
        public SportFilterControl()
        {
            this.InitializeComponent();
        }
    }
}
