/*
 * Code-behind for the YouTube upload window that only builds the XAML, because its Bind and Unbind
 * hooks attach nothing to the view model.
 */
using System.Windows;
using Autofac;
using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Managers;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace MotionCatalyst.Present.Dialogs;

public sealed partial class UploadToYouTubeDialog : IBindWindow<IUploadToYouTubeDialogVM>
{
	public UploadToYouTubeDialog() => InitializeComponent();

	public void Bind(IUploadToYouTubeDialogVM newVM) {}
	
	public void Unbind(IUploadToYouTubeDialogVM oldVM){}
}
