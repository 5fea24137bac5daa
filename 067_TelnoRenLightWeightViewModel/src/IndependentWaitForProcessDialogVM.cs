/*
 * Backs a wait-for-process dialog with bindable texts, progress and cancel settings. Every
 * property setter goes through the base SetValue so that bound views are notified. The
 * parameterless constructor fills in sample text. The parameterized one chains to it and then
 * overwrites the texts and derives CancelVisibility from cancellable. CancelCommand wraps Cancel
 * and is built on first read.
 */
using System;
using System.Windows;
using TelnoRen.Common.Commands;
using TelnoRen.LightWeightViewModel;
using System.Windows.Input;

namespace TelnoRen.LightweightViewModel
{
    public class IndependentWaitForProcessDialogVM : ViewModelBase
    {
        public IndependentWaitForProcessDialogVM()
        {
            MessageHeader = "Please wait, upgrading database.";
            Message = "1 hour and 4 minutes remaining in step 2 of 7.";
            Progress = 0.3;
            _cancellable = true;
        }

        /// <summary>
        /// Because this() runs first, Progress keeps its default of 30 unless it is set later. A
        /// cancellable value of false gives Collapsed and true gives Visible.
        /// </summary>
        public IndependentWaitForProcessDialogVM(bool cancellable, string messageHeader, string message, string dialogHeader = "Please wait") : this()
        {
            _cancellable = cancellable;
            DialogHeader = dialogHeader;
            MessageHeader = messageHeader;
            Message = message;
            CancelVisibility = cancellable ? Visibility.Visible : Visibility.Collapsed;
        }

        string _message;
        string _messageHeader;
        double _progress;
        bool _cancellable;
        ICommand _cancelCommand;
        Visibility _cancelVisibility;
        string _dialogHeader;

        public string DialogHeader
        {
            get { return _dialogHeader; }
            set { SetValue(ref _dialogHeader,value);}
        }

        public string MessageHeader
        {
            get { return _messageHeader; }
            set { SetValue(ref _messageHeader, value); }
        }

        public string Message
        {
            get { return _message; }
            set { SetValue(ref _message, value); }
        }
        public double Progress
        {
            get { return _progress; }
            // The fraction is scaled to a percentage on set, so 0.3 is stored and read back as 30.
            set { SetValue(ref _progress, 100 * value); }
        }

        public bool Cancellable
        {
            get { return _cancellable; }
            set { SetValue(ref _cancellable, value); }
        }

        public Visibility CancelVisibility
        {
            get { return _cancelVisibility; }
            set { SetValue(ref _cancelVisibility, value); }
        }

        public void Cancel()
        {
        }

        public ICommand CancelCommand
        {
            get {
                // The null-coalescing assignment creates the command once and returns that same
                // instance on later reads.
                return _cancelCommand ?? (_cancelCommand = new DelegateCommand(Cancel));
            }
        }
    }
}
