/*
 * Code-behind for the pressure-and-stance data box. It loads the XAML content and replaces the
 * default UI automation peer with a custom one.
 */
using System.Windows;
using System.Windows.Controls;
using MelraLin.WpfFramework.Automation;
using JetBrains.Annotations;
using TelnoRen.ViewModel.Interfaces;

namespace MotionCatalyst.Present.UserControls.DataBoxes.CenterOfPressure;

/// <summary>
///     Interaction logic for DataBoxPressureAndStanceControl.xaml
/// </summary>
[PublicAPI]
public sealed partial class DataBoxPressureAndStanceControl : UserControl
{
	public DataBoxPressureAndStanceControl()
	{
		InitializeComponent();
	}

	protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
	{
		// UI automation sees this control only through UserControlDisableAutomationPeer, not
		// through the standard UserControl peer.
		var peer = new UserControlDisableAutomationPeer(this);
		return peer;
	}
}
