/*
 * View model behind the sender window. It holds the user's name, e-mail and comments, the file
 * count and size text, and the progress and enabled state. Outside design mode, the constructor
 * creates the service, subscribes to its events, loads the logs and formats the summary. The send
 * command passes the inputs to the service, and the two event handlers switch the UI into and out
 * of the sending state. Name is required both by the command and by IDataErrorInfo validation.
 */
namespace TelnoRen.Applications.LogSender
{
    using System;
    using System.ComponentModel;
    using System.Windows.Input;

    internal class LogSenderVM : ViewModelBaseCopy, IDataErrorInfo
    {
        private string _comments;
        private string _email;
        private string _filesText;
        private string _name;
        private string _progressText;
        private double _progressValue;
        private string _sendButtonText;
        private bool _isSending;
        private string _sizeText;
        private ICommand _toggleSendCommand;
        private bool _userInputEnabled;
        private string _windowTitle;
        private readonly LogSenderService _logSender;
        private bool _canSend;

        public LogSenderVM()
        {
            WindowTitle = "TelnoRen Log Sender " + LogSenderService.VersionText;
            ProgressText = "Ready to send.";
            UserInputEnabled = true;
            CanSend = true;


            // Sample values exist only for the designer preview. No service is created there, so
            // _logSender stays null.
            if (InDesignMode)
            {
                Name = "Jane Doe";
                Email = "jane.doe@company.example";
                Comments = "Something happened bla bla bla bla....";
                ProgressValue = 45;
                FilesText = "2";
                SizeText = "2.53 MB";
                SendButtonText = "Send logs";
            }
            else
            {
                _logSender = new LogSenderService();

                // Subscribing before LoadLogFiles matters, because a load failure raises
                // SendLogsCompleted from inside that call and would otherwise be lost.
                _logSender.SendLogsStarted += SendLogsStarted;
                _logSender.SendLogsCompleted += SendLogsCompleted;
                _logSender.LoadLogFiles();

                // LogCollection stays null when loading failed; that failure was already reported.
                FilesText = string.Format("Log files: {0}", _logSender.LogCollection?.LogFiles.Count ?? 0);

                var totalSizeMb = _logSender.LogCollection?.TotalSizeMB ?? 0;
                // Sizes under 1 MB are shown in kB: 0.5 MB becomes "512 kB", 2.531 MB becomes
                // "2.53 MB", and a failed load becomes "0 kB".
                if (totalSizeMb < 1)
                    SizeText = string.Format("{0} kB", Math.Round(totalSizeMb * 1024.0, 2));
                else
                    SizeText = string.Format("{0} MB", Math.Round(totalSizeMb, 2));
            }
        }



        public bool IsSending
        {
            get { return _isSending; }
            set { SetValue(ref _isSending, "IsSending",  value); }
        }

        public bool CanSend
        {
            get { return _canSend; }
            set { SetValue(ref _canSend, "CanSend", value); }
        }

        public bool UserInputEnabled
        {
            get { return _userInputEnabled; }
            set { SetValue(ref _userInputEnabled, "UserInputEnabled", value); }
        }

        public string WindowTitle
        {
            get { return _windowTitle; }
            set { SetValue(ref _windowTitle, "WindowTitle", value); }
        }

        public string Name
        {
            get { return _name; }
            set { SetValue(ref _name, "Name", value); }
        }

        public string Email
        {
            get { return _email; }
            set { SetValue(ref _email, "Email", value); }
        }

        public string Comments
        {
            get { return _comments; }
            set { SetValue(ref _comments, "Comments", value); }
        }

        public string ProgressText
        {
            get { return _progressText; }
            set { SetValue(ref _progressText, "ProgressText", value); }
        }

        public double ProgressValue
        {
            get { return _progressValue; }
            set { SetValue(ref _progressValue, "ProgressValue",  value); }
        }

        public string FilesText
        {
            get { return _filesText; }
            set { SetValue(ref _filesText, "FilesText",  value); }
        }

        public string SizeText
        {
            get { return _sizeText; }
            set { SetValue(ref _sizeText, "SizeText", value); }
        }

        public string SendButtonText
        {
            get { return _sendButtonText; }
            set { SetValue(ref _sendButtonText, "SendButtonText", value); }
        }

        public ICommand ToggleSendCommand
        {
            // The command is created once, on first access. Its Name check is re-evaluated
            // whenever WPF's CommandManager suggests a requery, through RelayCommandCopy.
            get { return _toggleSendCommand ?? (_toggleSendCommand = new RelayCommandCopy(Send, CanSendLog)); }
        }

        private bool CanSendLog(object o)
        {
            return !String.IsNullOrEmpty(Name);
        }

        private void Send(object obj)
        {
            // IsSending turns true only when the service raises SendLogsStarted from its worker
            // task, not at this call.
            if (IsSending)
                return;

            _logSender.SendLogsAsync(Name, Email, Comments);
        }

        private void SendLogsStarted(object sender, EventArgs e)
        {
            ProgressText = "Sending.. please wait. This could take a few minutes.";
            IsSending = true;
            UserInputEnabled = false;
            CanSend = false;
        }

        /// <summary>
        /// Handles both send results and the load failures raised during construction, which arrive
        /// before the window is shown.
        /// </summary>
        private void SendLogsCompleted(object sender, AsyncLogSendCompletedEventArgs eventArgs)
        {
            if (eventArgs == null || eventArgs.Result == null)
            {
                return;
            }

            // All flags are reset first. The cases below that must block another attempt set
            // CanSend back to false.
            CanSend = true;
            UserInputEnabled = true;
            IsSending = false;

            switch (eventArgs.Result.Status)
            {
                case LogSendStatus.Ok:
                    ProgressText = "Completed.";
                    ProgressValue = 100.0;
                    break;

                // This is the only failure that leaves CanSend true, so the user can retry.
                case LogSendStatus.ErrorSendingEmail:
                    ProgressText = "Error sending e-mail.";
                    ProgressValue = 0.0;
                    break;

                case LogSendStatus.LogFilesNotFound:
                    ProgressText = "No log files found.";
                    ProgressValue = 0.0;
                    CanSend = false;
                    break;

                case LogSendStatus.LogsDirectoryNotFound:
                    ProgressText = "Logs folder was not found. Is TelnoRen installed?";
                    ProgressValue = 0.0;
                    CanSend = false;
                    break;

                case LogSendStatus.UnknownError:
                    // Concatenating the exception uses its ToString, so the text includes the
                    // exception type, message and stack trace.
                    ProgressText = "Error: " + eventArgs.Error;
                    ProgressValue = 0.0;
                    CanSend = false;
                    break;
            }
        }

        #region Implementation of IDataErrorInfo

        /// <summary>
        /// Only Name is validated. Any other column returns an empty string, which WPF treats as
        /// valid.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "Name":
                        if (String.IsNullOrEmpty(Name))
                        {
                            return "Name is a required field";
                        }
                        break;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Never assigned, so it stays null, meaning no object-level error.
        /// </summary>
        public string Error { get; private set; }

        #endregion
    }
}
