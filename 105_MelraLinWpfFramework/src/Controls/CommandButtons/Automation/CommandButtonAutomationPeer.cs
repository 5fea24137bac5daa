/*
 * Exposes a CommandButton to UI Automation through the Invoke pattern, returning itself for Invoke
 * requests and leaving every other pattern to the base peer.
 */
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MelraLin.WpfFramework.Controls.CommandButtons.Automation;

public class CommandButtonAutomationPeer( CommandButton owner ) : CommandButtonBaseAutomationPeer( owner ), IInvokeProvider
{
    protected override string GetClassNameCore() => nameof( CommandButton );

    public override object? GetPattern( PatternInterface patternInterface ) =>
        patternInterface is not PatternInterface.Invoke ? base.GetPattern( patternInterface ) : this;

    public void Invoke()
    {
        if( !IsEnabled() )
        {
            throw new ElementNotEnabledException();
        }

        // The click is queued on the dispatcher at Input priority, so Invoke returns before the
        // button's click logic runs.
        Dispatcher.BeginInvoke( DispatcherPriority.Input, new DispatcherOperationCallback( _ =>
            {
                ( ( CommandButton )Owner ).OnClickInternal();
                return null;
            } ),
            null );
    }
}
