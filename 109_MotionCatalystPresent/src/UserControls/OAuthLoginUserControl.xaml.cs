/*
 * Code-behind whose constructor only loads the control's XAML markup.
 */
using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls;

public sealed partial class OAuthLoginUserControl : UserControl
{
    public OAuthLoginUserControl()
    {
        InitializeComponent();
    }
}
