/*
 * Code-behind for the assessment menu that turns view-model events into modal dialogs owned by
 * this control. Bind hooks handlers to the home menu, online login and hot key parts of the
 * assessment view model, and Unbind removes them. DataContextChanged drives both, so only one view
 * model is hooked at a time. Dialog windows come from WindowManager as children of this control
 * and are disposed once closed.
 */
using System.Windows;
using System.Windows.Controls;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.WpfFramework.Managers;
using MotionCatalyst.Present.Dialogs;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Assessment;
using TelnoRen.ViewModel.Interfaces.Settings;

namespace MotionCatalyst.Present.UserControls.Assessment
{
	/// <summary>
	/// Interaction logic for AssessmentMenu.xaml
	/// </summary>
	public sealed partial class AssessmentMenu : UserControl, IBindUserControl<IAssessmentVM>
	{
		/// <summary>
		/// The view model whose events are currently hooked; Unbind reads this field rather than
		/// its argument.
		/// </summary>
		private IAssessmentVM? _viewModel;

		public AssessmentMenu()
	    {
	        InitializeComponent();
	        // A data context already present once InitializeComponent returns is bound here,
	        // because the change handler is attached only on the next line.
	        if(DataContext is IAssessmentVM viewModel)
	            Bind(viewModel);
	        DataContextChanged += ViewDataContextChanged;
		}

		/// <summary>
		/// Subscribes to the home menu, online login and hot key dialog events; binding twice
		/// without Unbind would subscribe the handlers twice.
		/// </summary>
		public void Bind(IAssessmentVM newValue)
		{
		    _viewModel = newValue;
			if (_viewModel == null)
				return;
			_viewModel.HomeMenu.ShowSettings += ShowSettingsDialog;
			_viewModel.HomeMenu.ShowHelp += ShowHelpDialog;
			_viewModel.HomeMenu.ShowAbout += ShowAboutDialog;
			_viewModel.HomeMenu.ShowEndSessionDialog += ShowEndSessionDialog;
			_viewModel.ObvaNexLogin.ShowLoginDialogAsync += ShowLoginDialogAsync;
			_viewModel.ObvaNexLogin.ShowObvaNexDialog += ShowObvaNexDialog;
			_viewModel.HotKey.ShowSwitchStudentOrGroupDropdownEvent += ShowSelectStudentOrGroup;
		}

		
		/// <summary>
		/// Detaches handlers from the stored view model, not from the one passed in, then clears
		/// the field; with nothing bound it does nothing.
		/// </summary>
		public void Unbind(IAssessmentVM viewModel)
		{
			if (_viewModel == null)
				return;
			_viewModel.HomeMenu.ShowSettings -= ShowSettingsDialog;
			_viewModel.HomeMenu.ShowHelp -= ShowHelpDialog;
			_viewModel.HomeMenu.ShowAbout -= ShowAboutDialog;
			_viewModel.HomeMenu.ShowEndSessionDialog -= ShowEndSessionDialog;
			_viewModel.ObvaNexLogin.ShowLoginDialogAsync -= ShowLoginDialogAsync;
			_viewModel.ObvaNexLogin.ShowObvaNexDialog -= ShowObvaNexDialog;
			_viewModel.HotKey.ShowSwitchStudentOrGroupDropdownEvent -= ShowSelectStudentOrGroup;
			_viewModel = null;
		}

		private void ViewDataContextChanged(object _, DependencyPropertyChangedEventArgs e)
		{
			// Unbind has to run before Bind, because Bind overwrites _viewModel and Unbind would
			// otherwise detach the new view model's handlers.
			if (e.OldValue is IAssessmentVM oldViewModel)
				Unbind(oldViewModel);
			if (e.NewValue is IAssessmentVM newViewModel)
				Bind(newViewModel);
		}
		private void ShowAboutDialog(IHelpVM helpVM)
		{
			// ShowDialog blocks until the window closes, and the using declaration then disposes
			// it.
			using var win = WindowManager.Instance.CreateChildWindow<AboutScreen, IHelpVM>(this, helpVM);
			win.ShowDialog();
		}
		
		private void ShowHelpDialog(IHelpVM helpVM)
		{
			using var win = WindowManager.Instance.CreateChildWindow<HelpDialog, IHelpVM>(this, helpVM);
			win.ShowDialog();
		}

		private void ShowEndSessionDialog(IEndSessionDialogVM vm, Action<EndSessionResultEnum> callback)
			=> EndSessionDialog.Ask(this, vm, callback);

		private Task ShowLoginDialogAsync(IObvaNexLoginDialogVM vm) => ObvaNexLoginDialog.ShowAsync(this, vm);

		private void ShowObvaNexDialog(IObvaNexDialogVM vm) => ObvaNexDialog.Show(this, vm);

		/// <summary>
		/// The capture hot key asks for a student when none is active. The assessment has no
		/// student drop-down, so the recording's athlete choice opens the student or group dialog.
		/// </summary>
		private void ShowSelectStudentOrGroup()
		{
			var command = _viewModel?.Recording.NewAthleteCommand;
			// Comparing to true treats a missing view model or command as not executable, so the
			// hot key then does nothing.
			if (command?.CanExecute(null) == true)
				command.Execute(null);
		}

		private void ShowSettingsDialog(ISettingsVM settingsVM)
		{
			using var win = WindowManager.Instance.CreateChildWindow<SettingsDialog, ISettingsVM>(this, settingsVM);
			win.ShowDialog();
		}
	}
}
