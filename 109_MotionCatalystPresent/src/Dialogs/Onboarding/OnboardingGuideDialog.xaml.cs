/*
 * Closes an onboarding guide window when its view model raises OnUserInteraction. Bind holds the
 * view model and subscribes to that event, and Unbind undoes both. Every closing path asks the
 * view model to update its don't-show-again setting.
 */
using System;
using System.ComponentModel;
using System.Windows;

using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Managers;

using ReactiveUI;

using TelnoRen.ViewModel.Interfaces.Onboarding;

namespace MotionCatalyst.Present.Dialogs.Onboarding;

/// <summary>
/// Interaction logic for OnboardingGuideDialog.xaml
/// </summary>
public sealed partial class OnboardingGuideDialog : CustomWindow, IBindWindow<IOnboardingGuideVM>
{
	private IOnboardingGuideVM _viewModel;

	public OnboardingGuideDialog()
	{
		InitializeComponent();
	}

	public void Bind(IOnboardingGuideVM viewModel)
	{
		_viewModel = viewModel;
		viewModel.OnUserInteraction += OnAfterResponse;
	}

	public void Unbind(IOnboardingGuideVM viewModel)
	{
		viewModel.OnUserInteraction -= OnAfterResponse;
		_viewModel = null;
	}

	private void OnAfterResponse(object _, EventArgs __)
	{
		Close();
	}

	/// <summary>
	/// Runs for any close, including one the user starts directly. It does nothing once Unbind has
	/// set _viewModel to null.
	/// </summary>
	private void OnClosing(object _, CancelEventArgs e)
	{
		_viewModel?.UpdateDontShowAgainSetting();
	}
}
