/*
 * Backs a wait dialog whose header and texts come from a ShowPleaseWaitDialogMessage. The message
 * can close the dialog through its CloseDialogRequested event. Progress is shown either as
 * indeterminate or as a value. When cancelling is allowed, an optional cancel action runs before
 * the dialog closes.
 */
using System.Windows;
using System.Windows.Input;
using MelraLin.WpfFramework.VM;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Dialogs;

public class PleaseWaitDialogVM : ViewModelDialogReactiveBase, IPleaseWaitDialogVM, IDialogVM
{
	private readonly Action? _onCancelCallback;

	private ICommand? _cancelCommand;

	private bool _cancellable;

	private string? _dialogHeader;

	private bool _isProgressIndeterminate;

	private string? _message;

	private string? _messageTitle;

	private double _progress;

	public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = ReactiveUI.ReactiveCommand.Create(Cancel));

	public bool Cancellable
	{
		get
		{
			return _cancellable;
		}
		set
		{
			_ = this.RaiseAndSetIfChanged(ref _cancellable, value);
		}
	}

	public Visibility CancelVisibility
	{
		get
		{
			// This value is derived from Cancellable on each read and is not stored.
			if (!Cancellable)
			{
				return Visibility.Collapsed;
			}

			return Visibility.Visible;
		}
	}

	public string? DialogHeader
	{
		get
		{
			return _dialogHeader;
		}
		private set
		{
			_ = this.RaiseAndSetIfChanged(ref _dialogHeader, value);
		}
	}

	public bool IsProgressIndeterminate
	{
		get
		{
			return _isProgressIndeterminate;
		}
		set
		{
			_ = this.RaiseAndSetIfChanged(ref _isProgressIndeterminate, value);
		}
	}

	public string? Message
	{
		get
		{
			return _message;
		}
		protected set
		{
			_ = this.RaiseAndSetIfChanged(ref _message, value);
		}
	}

	public string? MessageTitle
	{
		get
		{
			return _messageTitle;
		}
		set
		{
			_ = this.RaiseAndSetIfChanged(ref _messageTitle, value);
		}
	}

	public double Progress
	{
		get
		{
			return _progress;
		}
		set
		{
			// The stored value is the input times 100, so setting 0.25 makes the getter return
			// 25.0. A fraction from 0 to 1 therefore reads back as a percentage.
			_ = this.RaiseAndSetIfChanged(ref _progress, 100.0 * value);
		}
	}

	public Action<WaitDialogViewMode>? StateChanged { get; set; }

	public PleaseWaitDialogVM(ShowPleaseWaitDialogMessage message, bool isProgressIndeterminate, bool canCancel = false, Action? onCancelCallback = null)
	{
		// Through this subscription the message keeps a reference to this view model, which lets
		// the sender close the dialog.
		message.CloseDialogRequested += base.RaiseCloseDialog;
		DialogHeader = message.DialogHeader;
		MessageTitle = message.MessageTitle;
		Message = message.Message;
		Cancellable = canCancel;
		IsProgressIndeterminate = isProgressIndeterminate;
		_onCancelCallback = onCancelCallback;
	}

	public void Cancel()
	{
		// The callback runs before the dialog closes and is skipped when none was given.
		_onCancelCallback?.Invoke();
		RaiseCloseDialog();
	}
}
