/*
 * Drives a manual test panel. The panel grows or shrinks a content string, shows a warning through
 * the message dialog service, and opens dialogs one at a time from a numbered list of factories.
 * Setting OpenDialogIndex closes the currently open dialog and opens the factory at that index.
 * Index 0 holds a null placeholder, so 0 means no dialog is open. UpdateDpi acts on whichever
 * dialog the index opened last.
 */
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Text;
using System.Windows.Input;

using MelraLin.WpfFramework.Controls;

using MotionCatalyst.Present.Dialogs.Users;
using MotionCatalyst.Present.Windows;

using ReactiveUI;

using TelnoRen.Model.Interfaces.Platform;

namespace MotionCatalyst.Present.Dialogs.Test;

/// <summary>
/// TestDialogVM is a design-level view model used to cycle through and preview known dialogs for visual inspection, layout verification, and manual testing.
///
/// The primary goal here is to support quick verification of a variety of scenarios that we need to test. Test updating DPI, creating dialogs, resizing dialogs, etc.
/// Instead of a strict unit test, this is a bread crumb for reminding us of what all we need to be testing 
/// This is Not a Unit Test.
/// </summary>
public sealed class TestDialogVM : ReactiveObject
{
	/// <summary>
	/// MoreContent appends the numbers 0 through 19. That adds 30 characters (ten one-digit and ten
	/// two-digit numbers), while LessContent removes 20 and never goes below 10.
	/// </summary>
	private const int IncrementCharacters = 20;
	private delegate CustomWindow WindowFactory();

	private readonly IMessageDialogService _messageDialogService;

	private string _content = "content qwerty";

	private CustomWindow _openDialog;
	private int _openDialogIndex;
	private readonly List<WindowFactory> _windowFactories = [];

	public TestDialogVM(IMessageDialogService messageDialogService)
	{
		_messageDialogService = messageDialogService;
		RegisterDialogs();
		MoreContent = ReactiveCommand.Create(() =>
		{
			var stringBuilder = new StringBuilder(Content.Length + IncrementCharacters);
			stringBuilder.Append(Content);
			for(int i = 0; i < IncrementCharacters; i++)
			{
				stringBuilder.Append(i);
			}

			Content = stringBuilder.ToString();
		});

		LessContent = ReactiveCommand.Create(() =>
		{
			// The result is clamped to at least IncrementCharacters / 2 = 10 characters. The start
			// value "content qwerty" has 14 characters, so the length is 14 − 20 = −6, which
			// becomes 10 and leaves "content qw". Content must already have at least 10
			// characters, or Substring throws.
			int length = Content.Length - IncrementCharacters;
			Content = Content.Substring(0, length >= IncrementCharacters / 2 ? length : IncrementCharacters / 2);
		});

		ShowWarning = ReactiveCommand.Create(() =>
		{
			_messageDialogService.ShowWarningDialog("header", Content);
		});

		ShowEndSessionDialog = ReactiveCommand.Create(() =>
		{
			var dialog = new EndSessionDialog();
			dialog.Show();
		});

		// If no dialog is open, casting null gives null and the call is skipped. An open dialog
		// must be a DpiAwareWindow, or the cast throws.
		UpdateDpi = ReactiveCommand.Create(() =>
		{
			((DpiAwareWindow)_openDialog)?.TestUpdateDpi();
		});
	}

	private void RegisterDialogs()
	{
		// This placeholder takes index 0, which matches OpenDialogIndexMin. SwitchOpenDialog only
		// opens indices above it, so selecting 0 just closes the current dialog.
		_windowFactories.Add(null);
		RegisterDialog<WindowSizingFixedDialog>();
		RegisterDialog<WindowSizingCanvas>();
		RegisterDialog<SplashScreen>();
		RegisterDialog<AboutScreen>();
		RegisterDialog<ChooseNewStudentOrGroupDialog>();
		RegisterDialog<ConfigureLightingControlDialog>();
		RegisterDialog<EndSessionDialog>();
		RegisterDialog<ForcePlateResetDialog>();
		RegisterDialog<FreeTrialDialog>();
		RegisterDialog<GroupDialog>();
		RegisterDialog<HelpDialog>();
		RegisterDialog<ImportVideoDialog>();
		RegisterDialog<LessonPreviewDialog>();
		RegisterDialog<LicenseDialog>();
		RegisterDialog<MailSettingsDialog>();
		RegisterDialog<NewVersionAvailableDialog>();
		RegisterDialog<OAuthAuthenticationWindow>();
		RegisterDialog<PleaseWaitDialog>();
		RegisterDialog<PleaseWaitForJobsDialog>();
		RegisterDialog<ProcessingPleaseWaitDialog>();
		RegisterDialog<QuickEmailDialog>();
		RegisterDialog<ObvaNexDialog>();
		RegisterDialog<ObvaNexLoginDialog>();
		RegisterDialog<SearchForOnlineUserProfileDialog>();
		RegisterDialog<SensorPlateConfigurationDialog>();
		RegisterDialog<SettingsDialog>();
		RegisterDialog<StudentDialog>();
		RegisterDialog<TasksProgressDialog>();
		RegisterDialog<UploadToOnlineDialog>();
		RegisterDialog<UploadToYouTubeDialog>();
		RegisterDialog<YouTubeSettingsDialog>();
	}

	/// <summary>
	/// Each call of the stored lambda builds a fresh TDialog, so a dialog that was closed is never
	/// reused.
	/// </summary>
	private void RegisterDialog<TDialog>()
		where TDialog : CustomWindow, new()
	{
		_windowFactories.Add(() => new TDialog());
	}

	private void CloseCurrentDialog()
	{
		_openDialog?.Close();
		_openDialog = null;
	}

	/// <summary>
	/// The current dialog is closed first, on every path. An index at or below the minimum, or
	/// above the maximum, therefore leaves no dialog open.
	/// </summary>
	private void SwitchOpenDialog(int dialogToOpen)
	{
		CloseCurrentDialog();
		if(dialogToOpen > OpenDialogIndexMin && dialogToOpen <= OpenDialogIndexMax)
		{
			// The property pattern also rejects a null factory, in addition to the range check
			// above.
			if(_windowFactories[dialogToOpen] is { } windowFactory)
			{
				_openDialog = windowFactory();
				_openDialog.Show();
			}
		}
	}

	public ICommand MoreContent { get; }
	public ICommand LessContent { get; }
	public ICommand ShowWarning { get; }
	public ICommand ShowEndSessionDialog { get; }
	public ICommand OpenCloseAll { get; }
	public ICommand UpdateDpi { get; }

	public string Content
	{
		get => _content;
		set => this.RaiseAndSetIfChanged(ref _content, value);
	}

	public int OpenDialogIndex
	{
		get => _openDialogIndex;
		set
		{
			var oldValue = _openDialogIndex;
			this.RaiseAndSetIfChanged(ref _openDialogIndex, value);
			// Comparing the old and new values keeps a repeated assignment of the same index from
			// closing and recreating the same dialog.
			if(!Equals(oldValue, _openDialogIndex))
			{
				SwitchOpenDialog(value);
			}
		}
	}

	public int OpenDialogIndexMin => 0;
	/// <summary>
	/// With 31 registered dialogs plus the placeholder, Count is 32 and the maximum index is 31.
	/// </summary>
	public int OpenDialogIndexMax => _windowFactories.Count - 1;
}
