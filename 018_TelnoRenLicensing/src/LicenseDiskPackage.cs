/*
 * Stores the license key, the last license response and other named string values as entries of
 * one password-protected zip archive in the license directory. Each read opens the archive and
 * extracts a single entry as UTF-8 text. Each write loads every entry into memory, changes one,
 * and rewrites the whole archive with AES-256 entries. A static lock serializes package access
 * across all instances in the process, and the constructor checks that an existing archive opens,
 * deleting it when it is found corrupt. HandleUpgradeToLicensePackage moves loose key and response
 * files into the package and then deletes them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;
using MelraLin.Utils.Extensions;
using TelnoRen.Utilities;

namespace TelnoRen.Licensing
{
    public sealed class LicenseDiskPackage : IDisposable
    {
        /// <summary>
        /// Name of the loose key file HandleUpgradeToLicensePackage migrates, and also the entry
        /// name the key is stored under inside the package.
        /// </summary>
        private const string LicenseKeyFilename = "TelnoRen.lic";
        /// <summary>
        /// Used both for the loose response file that gets migrated and for the response entry
        /// inside the package.
        /// </summary>
        private const string LastResponseFilename = "LicenseResponse.xml";
        /// <summary>
        /// Used for every open and every write of the archive, so all reads and writes must agree
        /// on it.
        /// </summary>
        private const string PackagePassword = "LICENSE_PACKAGE_PASSWORD_PLACEHOLDER";
        private const string PackageFilename = "TelnoRen.licpackage";

        /// <summary>
        /// Names of the package entries that hold the offline-check state (see LicenseConstants).
        /// </summary>
        public static class Keys
        {
            /// <summary>
            /// Callers pass these as keys to GetValue and SetValue, where each key becomes a zip
            /// entry name.
            /// </summary>
            public const string LastSuccessfulOnlineCheck = LicenseConstants.LastSuccessfulOnlineCheckKey;
            public const string LastUsageTimestamp = LicenseConstants.LastUsageTimestampKey;
            public const string RemainingOfflineUsages = LicenseConstants.RemainingOfflineUsagesKey;
            public const string MachineId = LicenseConstants.MachineIdKey;
            public const string LastOfflineUsageTimestamp = LicenseConstants.LastOfflineUsageTimestampKey;
            public const string CurrentSessionId = LicenseConstants.CurrentSessionIdKey;
            public const string ResponseTimestamp = LicenseConstants.ResponseTimestampKey;
            public const string LastFailedCheckReason = LicenseConstants.LastFailedCheckReasonKey;
            public const string LastFailedCheckTime = LicenseConstants.LastFailedCheckTimeKey;
        }

        // Lock used only within this class for licensing package-access
        private static readonly Lock GlobalFileLock = new Lock();

        /// <summary>
        /// Kept after construction so HandleUpgradeToLicensePackage can find the loose files and
        /// create a second package instance.
        /// </summary>
        private readonly IApplicationPaths _applicationPaths;

        /// <summary>
        /// Only a flag; no file handle is held between calls, since each access opens and closes
        /// the archive itself.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// Fixed at construction, so later changes to LicenseDir do not move the package.
        /// </summary>
        private string PackageFilePath { get; }

        private void HandleCorruptLicenseFile()
        {
            // Only handle the case where the package file itself is corrupt,
            // not I/O or access errors or missing directories.
            var packageFile = new FileInfo(PackageFilePath);
            // Nothing to remove if the file is already gone.
            if (!packageFile.Exists)
                return;

            try
            {
                packageFile.Delete();
                Log.General.Info("Deleted corrupted license file");
            }
            catch (Exception deleteEx)
            {
                // A failed delete is only logged, so the constructor still returns and later reads
                // of the unreadable archive may fail again.
                Log.Licensing.Error(deleteEx, "Failed to delete corrupted license file - application may not function correctly");
            }
        }

        public LicenseDiskPackage(IApplicationPaths applicationPaths)
        {
            _applicationPaths = applicationPaths ?? throw new ArgumentNullException(nameof(applicationPaths));

            PackageFilePath = Path.Combine(_applicationPaths.LicenseDir.FullName, PackageFilename);

            // Makes code-page encodings available to the zip library, which .NET otherwise does
            // not provide beyond a few built-in ones.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            // Validate the license package during construction.
            using (GlobalFileLock.EnterScope())
            {
                try
                {
                    // A missing package passes validation; only an existing but unreadable archive
                    // reaches the handlers below.
                    ValidatePackage();
                }
                catch (ZipException zex) when (zex.InnerException is IOException || zex.InnerException is UnauthorizedAccessException)
                {
                    Log.Licensing.Error(zex, "I/O failure while accessing the license package");
                    throw;
                }
                catch (IOException ioex)
                {
                    Log.Licensing.Error(ioex, "I/O failure while accessing the license package");
                    throw;
                }
                catch (UnauthorizedAccessException uaex)
                {
                    Log.Licensing.Error(uaex, "Access to the license package failed");
                    throw;
                }
                catch (ZipException zex)
                {
                    Log.Licensing.Error(zex, "Failed to open license package, license file may be corrupted");
                    // Any other ZipException counts as corruption: the file is deleted and
                    // construction succeeds, so reads return null and the next SetValue starts a
                    // fresh archive.
                    HandleCorruptLicenseFile();
                }
            }
        }

        public string LicenseKey
        {
            get
            {
                ObjectDisposedException.ThrowIf(_isDisposed, this);

                using (GlobalFileLock.EnterScope())
                {
                    return this.ReadEntry(LicenseKeyFilename);
                }
            }
            set
            {
                ObjectDisposedException.ThrowIf(_isDisposed, this);

                using (GlobalFileLock.EnterScope())
                {
                    // Null removes the key entry, and writes only when an entry exists, to avoid
                    // rewriting the archive for nothing.
                    if (value == null)
                    {
                        // GetValue and the getter below enter GlobalFileLock again on the same
                        // thread while it is already held here.
                        if (this.GetValue(LicenseKeyFilename) != null)
                            this.SetValue(LicenseKeyFilename, null);
                    }
                    else
                    {
                        // Changed key => Reset response
                        if (!string.Equals(this.LicenseKey, value, StringComparison.InvariantCultureIgnoreCase))
                            this.ResponseXml = null;

                        this.SetValue(LicenseKeyFilename, value);
                    }
                }
            }
        }

        public string ResponseXml
        {
            get
            {
                ObjectDisposedException.ThrowIf(_isDisposed, this);

                using (GlobalFileLock.EnterScope())
                {
                    return this.ReadEntry(LastResponseFilename);
                }
            }
            set
            {
                ObjectDisposedException.ThrowIf(_isDisposed, this);

                // The setter takes no lock itself and relies on SetValue entering it; null removes
                // the response entry.
                this.SetValue(LastResponseFilename, value);
            }
        }

        public void Dispose()
        {
            // Afterwards LicenseKey, ResponseXml, GetValue and SetValue throw
            // ObjectDisposedException.
            _isDisposed = true;
        }

        private void ValidatePackage()
        {
            // Check if the license package exists and if it can be read.
            if (!File.Exists(PackageFilePath))
                return;

            // Opening the archive and reading Count makes the library parse the archive's
            // directory, which raises ZipException when the file is not a valid archive.
            using (var zipFile = new ZipFile(PackageFilePath) { Password = PackagePassword, })
            {
                _ = zipFile.Count;
            }
        }

        /// <summary>
        /// Callers hold GlobalFileLock; returns null both for a missing package and for a missing
        /// entry, so the two cases look the same to callers.
        /// </summary>
        private string ReadEntry(string entryName)
        {
            if (!File.Exists(PackageFilePath))
                return null;

            using (var zipFile = new ZipFile(PackageFilePath) { Password = PackagePassword, })
            {
                var entry = zipFile.GetEntry(entryName);
                if (entry == null)
                    return null;

                using (var stream = zipFile.GetInputStream(entry))
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Any string works as a key, including LicenseKeyFilename and LastResponseFilename, since
        /// keys are simply entry names in the same archive.
        /// </summary>
        public string GetValue(string key)
        {
            ObjectDisposedException.ThrowIf(_isDisposed, this);

            using (GlobalFileLock.EnterScope())
            {
                return this.ReadEntry(key);
            }
        }

        public void SetValue(string key, string value)
        {
            ObjectDisposedException.ThrowIf(_isDisposed, this);

            using (GlobalFileLock.EnterScope())
            {
                // Entry name to raw bytes, holding the full contents so the archive can be
                // rewritten with one value changed.
                var allData = new Dictionary<string, byte[]>();

                if (File.Exists(PackageFilePath))
                {
                    using (var zipFile = new ZipFile(PackageFilePath) { Password = PackagePassword, })
                    {
                        foreach (ZipEntry entry in zipFile)
                        {
                            // Directory entries are skipped and so are dropped from the rewritten
                            // archive.
                            if (!entry.IsFile) continue;
                            using (Stream s = zipFile.GetInputStream(entry))
                            using (var ms = new MemoryStream())
                            {
                                s.CopyTo(ms);
                                allData[entry.Name] = ms.ToArray();
                            }
                        }
                    }
                }

                if (value == null)
                {
                    // Removing a key that isn't stored returns without touching the file.
                    if (!allData.ContainsKey(key))
                    {
                        return;
                    }

                    allData.Remove(key);
                }
                else
                {
                    allData[key] = Encoding.UTF8.GetBytes(value);
                }

                // Only the rebuild and write are retried; the read above runs once, and errors
                // there propagate unwrapped.
                const int maxRetries = 3;
                for (int attempt = 0; attempt < maxRetries; attempt++)
                {
                    try
                    {
                        var ms = new MemoryStream();
                        // The archive is built in memory first, so the file is only written once
                        // the full content exists.
                        using (var zipOutput = new ZipOutputStream(ms) { Password = PackagePassword, })
                        {
                            foreach (var kv in allData)
                            {
                                // Every entry, including unchanged ones, is rewritten with 256-bit
                                // AES encryption and the current UTC time as its timestamp.
                                var entry = new ZipEntry(kv.Key) { AESKeySize = 256, DateTime = DateTime.UtcNow, };
                                zipOutput.PutNextEntry(entry);
                                zipOutput.Write(kv.Value, 0, kv.Value.Length);
                                zipOutput.CloseEntry();
                            }
                        }

                        // Runs after the using block, because disposing the zip stream writes the
                        // archive's closing directory; MemoryStream.ToArray still works after the
                        // stream is closed.
                        DurableFileWrite.WriteAllBytes(PackageFilePath, ms.ToArray());
                        return;
                    }
                    catch (IOException ioex)
                    {
                        // On the third failed attempt the IOException is wrapped with the package
                        // path attached; earlier failures wait 100 ms and rebuild from allData.
                        if (attempt == maxRetries - 1)
                            throw new IOException("Access to the license package file failed", ioex).AddData(PackageFilePath, nameof(PackageFilePath));

                        System.Threading.Thread.Sleep(100);
                    }
                    catch (UnauthorizedAccessException uaex)
                    {
                        // Permission errors are not retried, since waiting would not change them.
                        throw new UnauthorizedAccessException("Access to the license package file is denied. Check file permissions.", uaex).AddData(PackageFilePath, nameof(PackageFilePath));
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the other public members, this method does not check the disposed flag.
        /// </summary>
        public void HandleUpgradeToLicensePackage()
        {
            using (GlobalFileLock.EnterScope())
            {
                var licenseFile = Path.Combine(_applicationPaths.LicenseDir.FullName, LicenseKeyFilename);
                var responseFile = Path.Combine(_applicationPaths.LicenseDir.FullName, LastResponseFilename);

                // Migration only happens when no package exists yet; if one does, the loose files
                // below are deleted without being read.
                if (!File.Exists(PackageFilePath))
                {
                    if (File.Exists(licenseFile) || File.Exists(responseFile))
                    {
                        Log.Licensing.Info("Moving license and response file into new license package");
                        // The nested instance runs its constructor and setters under the lock this
                        // thread already holds, and its constructor validation passes because no
                        // package file exists yet.
                        using (var licensePackage = new LicenseDiskPackage(_applicationPaths))
                        {
                            // The key must be set before the response, because setting a new key
                            // clears the stored response and would wipe a response written first.
                            licensePackage.LicenseKey = File.Exists(licenseFile) ? File.ReadAllText(licenseFile) : null;
                            licensePackage.ResponseXml = File.Exists(responseFile) ? File.ReadAllText(responseFile) : null;
                        }
                    }
                }

                // Cleanup runs only after migration, so the loose files' content is already in the
                // package before they are removed.
                try
                {
                    if (File.Exists(responseFile))
                        File.Delete(responseFile);
                }
                catch (Exception deleteEx)
                {
                    // Best-effort cleanup; log and continue
                    Log.Licensing.Warn(deleteEx, $"Failed to delete {responseFile}");
                }

                // A file that cannot be deleted is left in place, and the next call does not
                // migrate it again because the package now exists.
                try
                {
                    if (File.Exists(licenseFile))
                        File.Delete(licenseFile);
                }
                catch (Exception deleteEx)
                {
                    // Best-effort cleanup; log and continue
                    Log.Licensing.Warn(deleteEx, $"Failed to delete {licenseFile}");
                }
            }
        }

    }
}
