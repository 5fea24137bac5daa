using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace MotionCatalyst.Present.DebugView;

public sealed class HardwareStatusDebugView : UserControl, IComponentConnector
{
	internal ListBox DeviceList;

	private bool _contentLoaded;

	public HardwareStatusDebugView()
	{
		InitializeComponent();
	}

	[DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks", "10.0.15.0")]
	public void InitializeComponent()
	{
		if (!_contentLoaded)
		{
			_contentLoaded = true;
			Uri resourceLocator = new Uri("/MotionCatalyst.Present;component/debugview/hardwarestatusdebugview.xaml", UriKind.Relative);
			Application.LoadComponent(this, resourceLocator);
		}
	}

	[DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks", "10.0.15.0")]
	[EditorBrowsableAttribute(EditorBrowsableState.Never)]
	void IComponentConnector.Connect(int connectionId, object target)
	{
		if (connectionId == 1)
		{
			DeviceList = (ListBox)target;
		}
		else
		{
			_contentLoaded = true;
		}
	}
}
