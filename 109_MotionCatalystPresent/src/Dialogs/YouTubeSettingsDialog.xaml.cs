/*
 * Shows a modal OAuth window whenever the bound settings view model raises ShowOAuthWindow. Bind
 * and Unbind attach and detach that handler. Before the child window is created, the handler makes
 * sure the Internet Explorer browser emulation setting is in place.
 */
using System.Windows;
using MelraLin.Networking.OAuth;
using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Managers;
using MotionCatalyst.Present.Windows;
using TelnoRen.ViewModel.Interfaces;

namespace MotionCatalyst.Present.Dialogs
{
	/// <summary>
	/// Interaction logic for YouTubeSettingsDialog.xaml
	/// </summary>
	public sealed partial class YouTubeSettingsDialog : CustomWindow, IBindWindow<IGoogleSettingsVM>
	{
		public YouTubeSettingsDialog()
		{
			InitializeComponent();
		}

		public void Bind(IGoogleSettingsVM vm)
		{
			vm.ShowOAuthWindow += ShowOAuthWindow;
		}

		public void Unbind(IGoogleSettingsVM vm)
		{
			vm.ShowOAuthWindow -= ShowOAuthWindow;
		}

		private void ShowOAuthWindow(IOAuthBrowserParser vm)
		{
			// The emulation version is only set when it is not already present, so repeated
			// sign-ins skip that step.
			if(!InternetExplorerBrowserEmulation.IsBrowserEmulationSet())
			{
				InternetExplorerBrowserEmulation.SetBrowserEmulationVersion();
			}

			// ShowDialog blocks until the child window closes, and then the using declaration
			// disposes it when the method returns.
			using var authWindow = WindowManager.Instance.CreateChildWindow<OAuthAuthenticationWindow, IOAuthBrowserParser>(this, vm);
			authWindow.ShowDialog();
		}
	}
}
