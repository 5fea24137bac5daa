/*
 * A plain Window, not a CustomWindow. Its constructor only loads the XAML and sets up no binding
 * or logic.
 */
using System.Windows;
using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Managers;
using TelnoRen.ViewModel.Interfaces;

namespace MotionCatalyst.Present.Dialogs 
{ 
    public sealed partial class DebugView2 : Window
	{
		public DebugView2()
		{
			this.InitializeComponent();
		}
	}
}
