/*
 * Keeps a daily event count and its date in an XML file under the settings directory so the count
 * outlives the process. The constructor loads the file and, if the stored date is not today,
 * zeroes the count and stamps the current time; the property setters write the file after each
 * change.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml.Serialization;

using TelnoRen.Installation.Info;

namespace TelnoRen.Services.Logging
{
    public class SentryErrorReporterLimit
    {
        private Limits _limits;
        private readonly XmlSerializer _serializer = new XmlSerializer(typeof(Limits));

        private readonly object _syncRoot = new object();


        public SentryErrorReporterLimit()
        {
            ReadFromFile();

            // Compares local calendar dates, so a file stamped on any earlier day resets the count
            // to zero.
            if (LastUpdated.Date != DateTime.Now.Date)
            {
                ResetLimits();
            }
        }

        private static readonly string PathToFile =
            $"{ApplicationPaths.FromRegistry().SettingsDir}\\LoggerLimit.xml";

        public long Limit
        {
            // Interlocked.Read gives an untorn 64-bit read even in a 32-bit process.
            get => Interlocked.Read(ref _limits.Limit);
            private set
            {
                Interlocked.Exchange(ref _limits.Limit, value);
                SaveToFile();
            }
        }

        public DateTime LastUpdated
        {
            get => _limits.LastUpdate;
            private set
            {
                _limits.LastUpdate = value;
                SaveToFile();
            }
        }

        private void SaveToFile()
        {
            lock (_syncRoot)
            {
                // FileMode.Create truncates any earlier file, so it holds only the latest
                // snapshot.
                using var saveStream = new FileStream(PathToFile, FileMode.Create);
                _serializer.Serialize(saveStream, _limits);
            }
        }

        private void ReadFromFile()
        {
            // A missing or empty file is skipped, leaving _limits as it was.
            if (!File.Exists(PathToFile) || (new FileInfo(PathToFile)).Length == 0)
            {
                return;
            }
            
            lock (_syncRoot)
            {
                var loadStream = new FileStream(PathToFile, FileMode.Open);
                _limits = (Limits)_serializer.Deserialize(loadStream);
                loadStream.Close();
            }
        }

        public void ResetLimits()
        {
            SetLimit(0);
            SetLastUpdateDate(DateTime.Now);
        }

        public void SetLimit(int count)
        {
            Limit = count;
        }

        public void SetLastUpdateDate(DateTime date)
        {
            LastUpdated = date;
        }
        public void IncrementExceptionLimit()
        {
            // Changes only the in-memory count; the file is next written when Limit or LastUpdated
            // is set.
            Interlocked.Increment(ref _limits.Limit);
        }

    }
}
