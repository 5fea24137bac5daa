/*
 * Checks a remote text file for the newest released version. When that version is higher than the
 * running one, it raises NewVersionAvailable and asks the user whether to open the download page.
 * The constructor creates one WebClient and attaches the completion handler,
 * CheckForNewVersionAsync starts the download, and DownloadStringCompleted parses the result and
 * disposes the client. After a failed or cancelled download the client is kept, so the check can
 * run again. Once a download completes, the client is null and a later call only logs an error.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Diagnostics;
using TelnoRen.Present.Dialogs;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;

namespace TelnoRen.Communication.Versioning
{
    public class VersioningService
    {
        #region Members :O
        private const string CurrentVersionFileURL = "http://version.updates.example/current_version.txt";
        private const string DownloadPageURL = "http://downloads.updates.example";
        /// <summary>
        /// Only a strictly greater downloaded version triggers the notification.
        /// </summary>
        private readonly Version _runningVersion;
        /// <summary>
        /// Owner of the question dialog and the window closed when the user chooses to download.
        /// </summary>
        private readonly Window _mainWindow;
        /// <summary>
        /// Not readonly because it is set to null after the first download that completes without
        /// error.
        /// </summary>
        private WebClient _web;
        #endregion

        #region Events
        public event Action NewVersionAvailable;
        #endregion

        public VersioningService(Version runningVersion, Window mainWindow)
        {
            _runningVersion = runningVersion;
            _mainWindow = mainWindow;
            _web = new WebClient();
            _web.DownloadStringCompleted += DownloadStringCompleted;
        }

        public void CheckForNewVersionAsync()
        {
            try
            {
                Log.General.Info("Checking for newer TelnoRen version.");
                using (ProfilingHelper.Create(null, "CheckForNewVersionAsync send request"))
                {
                    // Started on the calling thread, so the completion (and the dialog it may
                    // show) comes back on that thread's context, e.g. the UI thread.
                    _web.DownloadStringAsync(new Uri(CurrentVersionFileURL, UriKind.Absolute));
                }
            }
            catch (System.Exception ex)
            {
                Log.General.Error("Error starting WebClient to download version information.\n" + ex);
            }
        }

        private void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            System.Console.WriteLine("VersioningService: {0} / {1} bytes received ({2}%)", e.BytesReceived, e.TotalBytesToReceive, e.ProgressPercentage);
        }

        /// <summary>
        /// Error and cancellation only log and return before the try block, so the WebClient
        /// survives for a retry. Otherwise the text is cleaned and parsed with Version.Parse:
        /// "2.1.0" plus a newline becomes 2.1.0, which is compared with the running version.
        /// </summary>
        private void DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.Cancelled || e.Error != null)
            {
                string error = e.Error != null ? e.Error.ToString() : "No error occurred.";

                Log.General.Info("Could not download the newest version info, probably due to missing Internet connection: " + error);
                return;
            }

            string downloadString = e.Result.Trim().Replace(Environment.NewLine, "");
            Log.General.Info($"Received information of newest TelnoRen version: {downloadString}");

            try
            {
                // Removing '\n' before trimming leaves a trailing '\r' from a "\r\n" ending, which
                // Trim then strips.
                string newestVersionString = e.Result.Replace("\n", "").Trim();
                Version newestVersion = Version.Parse(newestVersionString);
                if (newestVersion > _runningVersion)
                    NotifyNewerVersionIsAvailable(newestVersion);
                else
                    Log.General.Info("User was already running the most current version: " + _runningVersion);
            }
            catch (System.Exception ex)
            {
                Log.General.Error($"Error parsing the current version information: {e.Result}.\n{ex}");
            }
            finally
            {
                // Runs whether parsing succeeded or not.
                _web.Dispose();
                _web = null;
            }
        }

        /// <summary>
        /// Raises NewVersionAvailable and then shows a Yes/No dialog. If either throws, result
        /// stays None and nothing more happens. Yes or OK opens the download page and closes the
        /// main window.
        /// </summary>
        private void NotifyNewerVersionIsAvailable(Version newerVersion)
        {
            var result = MessageBoxResult.None;
            try
            {
                Log.General.Info($"A newer version ({newerVersion}) was available and the user will be notified of this.");
                NewVersionAvailable?.Invoke();
                result = MessageDialog.ShowQuestionDialog(_mainWindow, string.Format("Version {0} is now available", newerVersion),
                    "A new version of TelnoRen is available.\r\nClick Yes to exit and go to the download page. \r\nClick No to continue using this version.",
                    MessageBoxButton.YesNo);
            }
            catch (System.Exception ex)
            {
                Log.General.Error("Error notifying user of new version.\n" + ex);
            }

            try
            {
                if (result == MessageBoxResult.Yes || result == MessageBoxResult.OK)
                {
                    // UseShellExecute lets the URL open in the default browser instead of being
                    // run as a program.
                    Process.Start(new ProcessStartInfo(DownloadPageURL) { UseShellExecute = true });
                    _mainWindow.Close();
                }
            }
            catch (System.Exception ex)
            {
                Log.General.Error("Error launching browser or exiting TelnoRen.\n" + ex);
            }
        }
    }
}
