using System.Windows;
using MelraLin.WpfFramework.Controls.CommandButtons.Automation;
using MelraLin.WpfFramework.Controls.CommandButtons.Primitives;

namespace MelraLin.WpfFramework.Controls.CommandButtons;

/// <summary>
/// Represents a theme-aware command button control.
/// </summary>
public class CommandButton : CommandButtonBase
{
    #region "constructor"

    /// <summary>
    /// Static constructor used to override the DefaultStyleKeyProperty.
    /// </summary>
    static CommandButton()
    {
        // Lets a theme style keyed on CommandButton apply instead of the base type's style.
        DefaultStyleKeyProperty.OverrideMetadata(
            typeof(CommandButton),
            new FrameworkPropertyMetadata(typeof(CommandButton)));
    }

    #endregion "constructor"

    /// <summary>
    /// Create a peer for this control.
    /// </summary>
    protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer() => new CommandButtonAutomationPeer(this);

    /// <summary>
    /// Called when a CommandButton is clicked.
    /// </summary>
    protected override void OnClick()
    {
        // The peer is only looked up when an automation client listens for invoke events. Raising
        // the event before base.OnClick lets listeners see the invoke before Click handlers and
        // the command run.
        if (System.Windows.Automation.Peers.AutomationPeer.ListenerExists(System.Windows.Automation.Peers.AutomationEvents.InvokePatternOnInvoked))
        {
            System.Windows.Automation.Peers.AutomationPeer peer = System.Windows.Automation.Peers.UIElementAutomationPeer.CreatePeerForElement(this);
            // CreatePeerForElement may return null, so the event is skipped in that case.
            peer?.RaiseAutomationEvent(System.Windows.Automation.Peers.AutomationEvents.InvokePatternOnInvoked);
        }
        base.OnClick();
    }

    /// <summary>
    /// Accessor around protected OnClick method
    /// used by the automation peer.
    /// </summary>
    internal void OnClickInternal()
        => OnClick();

}
