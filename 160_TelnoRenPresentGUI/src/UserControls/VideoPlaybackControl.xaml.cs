/*
 * User control defined by its XAML markup; the code-behind holds no state or event handlers, only
 * a constructor that builds the declared elements.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using TelnoRen.Utilities;
using Microsoft.Expression.Effects;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel;
using TelnoRen.ViewModel.Messages;
using GalaSoft.MvvmLight.Messaging;
using TelnoRen.Present.Common;
using TelnoRen.Services.Logging;

namespace TelnoRen.Present.GUI.UserControls
{
	public partial class VideoPlaybackControl : UserControl
	{
		public VideoPlaybackControl()
		{
			InitializeComponent();
		}

	}
}
