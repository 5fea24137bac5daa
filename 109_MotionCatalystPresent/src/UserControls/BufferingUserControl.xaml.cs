/*
 * Shows a XAML-defined buffering view and supplies a UserControlDisableAutomationPeer in place of
 * the default automation peer.
 */
using MelraLin.WpfFramework.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls;

public sealed partial class BufferingUserControl : UserControl
{
    public BufferingUserControl()
    {
        InitializeComponent();
    }

    protected override AutomationPeer OnCreateAutomationPeer()
    {
        return new UserControlDisableAutomationPeer(this);
    }
}
