/*
 * Shared automation peer for CommandButtonBase controls. It reports them as the Button control
 * type and exposes Owner already cast to CommandButtonBase.
 */
using System.Windows.Automation.Peers;
using System.Windows.Controls.Primitives;
using MelraLin.WpfFramework.Controls.CommandButtons.Primitives;

namespace MelraLin.WpfFramework.Controls.CommandButtons.Automation;

public abstract class CommandButtonBaseAutomationPeer : ButtonBaseAutomationPeer
{
	protected CommandButtonBaseAutomationPeer( CommandButtonBase owner )
		: base( owner )
	{
	}

	public new CommandButtonBase Owner => ( CommandButtonBase ) base.Owner;

	protected override AutomationControlType GetAutomationControlTypeCore()
	{
		return AutomationControlType.Button;
	}
}
