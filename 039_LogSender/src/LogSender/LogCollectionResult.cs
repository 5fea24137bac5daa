/*
 * Carries the outcome of one log collection run: either a success with counts, size and the
 * written zip path, or a failure that holds only the exception.
 */
using System;

namespace LogSender
{
    public class LogCollectionResult
    {
        public readonly Exception Exception;
        public readonly int LogFileCount;
        public readonly int SettingsFileCount;
        public readonly bool Success;
        public readonly double TotalSizeMb;
        public string LogCollectionFile;

        public LogCollectionResult(bool success, int logFileCount, int settingsFileCount, double totalSizeMb, Exception e, string logCollectionFile)
        {
            Success = success;
            LogFileCount = logFileCount;
            SettingsFileCount = settingsFileCount;
            TotalSizeMb = totalSizeMb;
            Exception = e;
            LogCollectionFile = logCollectionFile;
        }

        /// <summary>
        /// In this failure form the counts and size stay zero and the collection file path stays
        /// null.
        /// </summary>
        public LogCollectionResult(Exception exception)
        {
            Success = false;
            Exception = exception;
        }
    }
}
