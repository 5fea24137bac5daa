/*
 * Backs a please-wait dialog built from a ShowPleaseWaitDialogMessage. The message supplies the
 * texts and can close the dialog through its CloseDialogRequested event. The caller chooses an
 * indeterminate or numeric progress display and whether cancelling is allowed. Cancel calls the
 * optional callback and then closes the dialog.
 */
using System;
using System.Windows;
using System.Windows.Input;
using MelraLin.WpfFramework.VM;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Dialogs
{
    public class PleaseWaitDialogVM : ViewModelDialogReactiveBase, IPleaseWaitDialogVM
    {
        private readonly Action _onCancelCallback;
        private ICommand _cancelCommand;
        private bool _cancellable;
        private string _dialogHeader;
        private bool _isProgressIndeterminate;
        private string _message;
        private string _messageTitle;
        private double _progress;


        public PleaseWaitDialogVM(ShowPleaseWaitDialogMessage message, bool isProgressIndeterminate, bool canCancel = false, Action onCancelCallback = null)
        {
            // Lets whoever sent the message close this dialog when the work ends; the subscription
            // is never removed, so the message keeps a reference to this instance.
            message.CloseDialogRequested += this.RaiseCloseDialog;
            DialogHeader = message.DialogHeader;
            MessageTitle = message.MessageTitle;
            Message = message.Message;
            Cancellable = canCancel;
            IsProgressIndeterminate = isProgressIndeterminate;
            _onCancelCallback = onCancelCallback;
        }

        public ICommand CancelCommand => _cancelCommand ??= new DelegateCommand(Cancel);

        public bool Cancellable
        {
            get => _cancellable;
            set => this.RaiseAndSetIfChanged(ref _cancellable, value);
        }

        /// <summary>
        /// Computed from Cancellable at read time; no separate change notification is raised for it
        /// here.
        /// </summary>
        public Visibility CancelVisibility => Cancellable ? Visibility.Visible : Visibility.Collapsed;

        public string DialogHeader
        {
            get => _dialogHeader;
            private set => this.RaiseAndSetIfChanged(ref _dialogHeader, value);
        }

        public bool IsProgressIndeterminate
        {
            get => _isProgressIndeterminate;
            set => this.RaiseAndSetIfChanged(ref _isProgressIndeterminate, value);
        }

        public string Message
        {
            get => _message;
            protected set => this.RaiseAndSetIfChanged(ref _message, value);
        }

        public string MessageTitle
        {
            get => _messageTitle;
            set => this.RaiseAndSetIfChanged(ref _messageTitle, value);
        }

        /// <summary>
        /// The setter stores a fraction scaled to a percentage, so assigning 0.25 stores and
        /// returns 25.
        /// </summary>
        public double Progress
        {
            get => _progress;
            set => this.RaiseAndSetIfChanged(ref _progress, 100 * value);
        }
        public Action<WaitDialogViewMode> StateChanged { get; set; }

        /// <summary>
        /// The callback runs before the dialog closes, so it can still act on the dialog state;
        /// without a callback this only closes the dialog.
        /// </summary>
        public void Cancel()
        {
            _onCancelCallback?.Invoke();
            RaiseCloseDialog();
        }
    }
}
