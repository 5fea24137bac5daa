/*
 * Sends the collected logs as one e-mail with the zip attached and reports progress through two
 * events. LoadLogFiles must run first: it builds a LogCollectionService and, when that throws,
 * raises SendLogsCompleted with a status matching the exception type while LogCollection stays
 * null. SendLogsAsync then runs the send on a background task. That task raises SendLogsStarted
 * just before mailing and SendLogsCompleted afterwards with Ok or a failure status. The types
 * below carry that status, any error and the included files to subscribers.
 */
namespace TelnoRen.Applications.LogSender
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Threading.Tasks;
    using System.Windows;
    using TelnoRen.Services.Email;

    public class LogSenderService
    {
       public event AsyncLogSendCompletedEventHandler SendLogsCompleted;
       public event EventHandler SendLogsStarted;

        public const string VersionText = "v0.1 (beta)";

        public LogCollectionService LogCollection { get; private set; }


        public LogSenderService()
        {
            LogCollection = null;
        }

        public void SendLogsAsync(string senderName, string senderEmail, string senderComments)
        {
            // Returns at once. The outcome arrives only through the events, raised on the task's
            // thread rather than on the caller's.
            Task.Factory.StartNew(() => SendLogs(senderName, senderEmail, senderComments));
        }

        /// <summary>
        /// Handlers must be attached before this call, because a load failure is reported here only
        /// through SendLogsCompleted, besides the message box the collection service shows.
        /// </summary>
        public void LoadLogFiles()
        {
            try
            {
                LogCollection = new LogCollectionService(20);
            }
            catch (DirectoryNotFoundException dirEx)
            {
                NotifyFailure(LogSendStatus.LogsDirectoryNotFound, dirEx);
            }
            catch (FileNotFoundException fileException)
            {
                NotifyFailure(LogSendStatus.LogFilesNotFound, fileException);
            }
            catch (Exception ex)
            {
                NotifyFailure(LogSendStatus.UnknownError, ex);
            }
        }

        private void SendLogs(string senderName, string senderEmail, string senderComments)
        {
            try
            {
                // Without a loaded collection the send ends with no event at all, so subscribers
                // get neither a start nor a completion.
                if (LogCollection == null)
                {
                    return;
                }

                if (senderName == null)
                {
                    senderName = String.Empty;
                }

                // For example, 3 files totalling 1.5 MB give "Files: 3 files / 1.5 MB". The "0.##"
                // format drops trailing zeros, so 2.0 prints as "2".
                string body =
                       String.Format("Name: {0}\r\nE-mail: {1}\r\nFiles: {2} files / {3} MB\r\nComments: \r\n{4}\r\n\r\n\r\nLog files are attached in this e-mail.\r\n\r\n- LogSender {5}",
                                     senderName, senderEmail, LogCollection.LogFiles.Count,
                                     LogCollection.TotalSizeMB.ToString("0.##"), senderComments, VersionText);

                NotifyStarted();

                List<FileInfo> attachments = new List<FileInfo>() { LogCollection.ZipFile };

                // A 30-character comment becomes its first 25 characters plus "...", and a null
                // comment becomes empty. The subject line is then "[LogSender] name: shortened
                // comment".
                var shortComments = (senderComments == null) ? "" : (senderComments.Length > 25 ? senderComments.Substring(0, 25) + "..." : senderComments);

                bool mailSent = SendLogsByEmail("[LogSender] " + senderName + ": " + shortComments, body, attachments);

                // A false return from the mail call is reported as ErrorSendingEmail, with no
                // exception attached.
                if (!mailSent)
                {
                    NotifyFailure(LogSendStatus.ErrorSendingEmail);
                    return;
                }

                NotifySuccess(LogCollection.LogFiles);
            }
            catch (Exception ex)
            {
                // Any exception thrown while building or sending is reported as UnknownError with
                // the exception attached, then also shown in a message box.
                NotifyFailure(LogSendStatus.UnknownError, ex);
                MessageBox.Show(ex.ToString());
            }
        }

        private static bool SendLogsByEmail(string subject, string body, IEnumerable<FileInfo> attachments = null)
        {
            return EmailService.SendMail("bugreporter@company.example", "bugreporter@company.example", "bugreporter@company.example", "SMTP_PASSWORD_PLACEHOLDER", "smtp.gmail.com", 587, true, subject, body, null, attachments);
        }


        /// <summary>
        /// Exceptions from Started handlers are swallowed so the send goes on. The completion
        /// notifiers below show them in a message box instead.
        /// </summary>
        private void NotifyStarted()
        {
            try
            {
                if (SendLogsStarted != null)
                {
                    SendLogsStarted(this, new EventArgs());
                }
            }
            catch (Exception) { }
        }

        private void NotifySuccess(ICollection<FileInfo> logFiles)
        {
            try
            {

                if (SendLogsCompleted == null)
                {
                    return;
                }

                var result = new LogSendResult(LogSendStatus.Ok, logFiles);
                SendLogsCompleted(this, new AsyncLogSendCompletedEventArgs(result, null, false, null));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Failures pass no file list, so the result gets an empty list. Cancelled is false and
        /// user state is null in every call here.
        /// </summary>
        private void NotifyFailure(LogSendStatus status, Exception error = null)
        {
            try
            {
                if (SendLogsCompleted == null)
                {
                    return;
                }

                var result = new LogSendResult(status, null);
                SendLogsCompleted(this, new AsyncLogSendCompletedEventArgs(result, error, false, null));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }
    }

    /// <summary>
    /// Ok comes only from a successful send. The two not-found values come from LoadLogFiles,
    /// ErrorSendingEmail from a false mail result, and UnknownError from either path.
    /// </summary>
    public enum LogSendStatus
    {
        Ok = 0,
        LogsDirectoryNotFound = 1,
        LogFilesNotFound = 2,
        ErrorSendingEmail = 3,
        UnknownError = 4
    }

    public delegate void AsyncLogSendCompletedEventHandler(object sender, AsyncLogSendCompletedEventArgs eventArgs);

    /// <summary>
    /// Adds the LogSendResult to the standard error, cancelled and user-state fields of the base
    /// class.
    /// </summary>
    public class AsyncLogSendCompletedEventArgs : AsyncCompletedEventArgs
    {
        public LogSendResult Result { get; private set; }

        public AsyncLogSendCompletedEventArgs(
                                     LogSendResult result,
                                     Exception error, 
                                     bool cancelled,
                                     Object userState) : 
            base(error, cancelled, userState)
        {
            Result = result;
        }

    }

    /// <summary>
    /// LogFiles is never null after construction, because a null argument is replaced by an empty
    /// list.
    /// </summary>
    public class LogSendResult
    {
        public LogSendStatus Status;
        public ICollection<FileInfo> LogFiles;

        public LogSendResult(LogSendStatus status, ICollection<FileInfo> logFiles = null)
        {
            Status = status;

            if (logFiles == null)
            {
                LogFiles = new List<FileInfo>();
            }
            else
            {
                LogFiles = logFiles;
            }
        }
    }

}
