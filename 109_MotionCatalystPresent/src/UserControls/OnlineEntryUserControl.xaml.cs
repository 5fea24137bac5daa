/*
 * Code-behind whose constructor just loads this control's XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls;

public sealed partial class OnlineEntryUserControl : UserControl
{
    public OnlineEntryUserControl()
    {
        InitializeComponent();
    }
}
