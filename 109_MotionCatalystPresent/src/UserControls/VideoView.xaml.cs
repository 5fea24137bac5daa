/*
 * A WPF user control that holds the current view angle as a dependency property, starting at
 * FaceOn, so XAML can bind or style it.
 */
using MelraLin.Video.GUI;
using System;
using System.Windows.Controls;
using System.Windows;
using MelraLin.WpfFramework;
using MotionCatalyst.Settings;
using Autofac;
using MelraLin.Win32;
using Vanara.PInvoke;
using HWND = System.IntPtr;
using MotionCatalyst.Settings.Gui;
using DynamicData;
using MotionCatalyst.Logging;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using MelraLin.Collect.Core;
using Helpers = MelraLin.WpfFramework.Helpers;

namespace MotionCatalyst.Present.UserControls
{
	public sealed partial class VideoView : UserControl
	{
		public VideoView()
		{
			// Loads the control's XAML markup, so it must run before any named element is touched.
			InitializeComponent();
		}

		/// <summary>
		/// Registered through the framework helper, which takes the wrapper property by expression
		/// and FaceOn as its default.
		/// </summary>
		public static readonly DependencyProperty CurrentViewProperty = Helpers.For<VideoView>.Register(_ => _.CurrentViewAngles, ViewAnglesEnum.FaceOn);
		public ViewAnglesEnum CurrentViewAngles
		{
			// GetValue returns an object, so a null result falls back to the enum's zero value
			// instead of failing the unboxing cast.
			get => (ViewAnglesEnum)(GetValue(CurrentViewProperty) ?? default(ViewAnglesEnum));
			set => SetValue(CurrentViewProperty, value);
		}
	}
}
