/*
 * Records an unhandled exception in the Windows event log with its message, stack trace and the
 * hook it came from, tells the user, and then ends the process.
 */
using System;
using System.Diagnostics;
using System.Windows;

namespace LogSender
{
    public static class ErrorHandling
    {
        public static void LogUnhandledException(Exception e, string source)
        {
            // Writes under source "VelsaNo" with event id 978, so entries can be filtered by
            // both.
            using (EventLog eventLog = new("LogSender") { Source = "VelsaNo", Log = "" })
            {
                eventLog.WriteEntry($"Exception message: {e.Message} {Environment.NewLine}{Environment.NewLine}Stack Trace: {e.StackTrace}{Environment.NewLine}{Environment.NewLine}Source: {source}",
                    EventLogEntryType.Error, 978);
            }

            // The message box blocks until the user closes it, so the process exits only after
            // that.
            MessageBox.Show($"An error occurred: {e.Message} \n\nThe application will now be terminated. Please restart the application and try again", "Log Sender");

            Environment.Exit(0);
        }
    }
}
