/*
 * Reads, writes and deletes string values under one application key of HKEY_LOCAL_MACHINE, with
 * one RegistryValue object per value name. Each call opens the key again and disposes it, so
 * nothing is cached between calls and no state is shared but the key path. GetValue and
 * DeleteValue throw AppRegistryKeyNotFoundException for a missing key, and TryGetValue,
 * TrySetValue and TryDeleteValue turn failures into null or false. When the caller allows it,
 * SetValue falls back to an elevated reg import of a temporary .reg file if the direct write is
 * refused.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Security;
using Microsoft.Win32;
using TelnoRen.Installation.Info;

namespace MotionCatalyst.Installation.Windows
{
    /// <summary>
    /// The values the installer keeps for the application under HKEY_LOCAL_MACHINE. GetValue
    /// throws <see cref="AppRegistryKeyNotFoundException"/> when the key or value is missing,
    /// TryGetValue gives null then. Writing under HKEY_LOCAL_MACHINE needs administrator rights;
    /// a caller without them may ask for the value to be imported from a .reg file instead, which
    /// Windows runs elevated after asking the user.
    /// </summary>
    public sealed class AppRegistryService : IAppRegistryService
    {
        /// <summary>
        /// Key of the application below HKEY_LOCAL_MACHINE; the install keeps the names of the
        /// older installs, so that they are found again.
        /// </summary>
        public static string ApplicationSubKeyPath =>
            $@"SOFTWARE\{ProductInformation.OldInstallManufacturerName}\{ProductInformation.OldInstallProductName}";

        /// <summary>
        /// Each property is bound here to the name stored in the registry, which need not match the
        /// property name, e.g. InstallDir reads "Path" and DataDir reads "DataPath".
        /// </summary>
        public AppRegistryService()
        {
            ApplicationDir = new RegistryValue("ApplicationPath");
            DatabaseDirRedirect = new RegistryValue("DatabasePath");
            DatabaseFile = new RegistryValue("DatabaseFilePath");
            DataDir = new RegistryValue("DataPath");
            Install = new RegistryValue("Install");
            InstallDir = new RegistryValue("Path");
            LastVerifiedTime = new RegistryValue("LastVerifiedTime");
            ManufacturerName = new RegistryValue("ManufacturerName");
            SourceDir = new RegistryValue("SourceDir");
            TempDirRedirect = new RegistryValue("TempDirRedirect");
            Version = new RegistryValue("Version");
        }

        /// <summary>
        /// Four of these are typed IAppRegistryValue and the rest IReadOnlyAppRegistryValue; all
        /// are RegistryValue instances built in the constructor.
        /// </summary>
        public IReadOnlyAppRegistryValue ApplicationDir { get; }
        public IAppRegistryValue DatabaseDirRedirect { get; }
        public IReadOnlyAppRegistryValue DatabaseFile { get; }
        public IAppRegistryValue DataDir { get; }
        public IAppRegistryValue Install { get; }
        public IReadOnlyAppRegistryValue InstallDir { get; }
        public IAppRegistryValue LastVerifiedTime { get; }
        public IReadOnlyAppRegistryValue ManufacturerName { get; }
        public IReadOnlyAppRegistryValue SourceDir { get; }
        public IReadOnlyAppRegistryValue TempDirRedirect { get; }
        public IReadOnlyAppRegistryValue Version { get; }

        /// <summary>
        /// One string value of the application key.
        /// </summary>
        private sealed class RegistryValue : IAppRegistryValue
        {
            private readonly string _name;

            public RegistryValue(string name)
            {
                _name = name;
            }

            public string GetValue()
            {
                // The key is opened read-only and disposed when the method ends, so each read sees
                // the registry as it is now.
                using var key = Registry.LocalMachine.OpenSubKey(ApplicationSubKeyPath, false);
                if (key == null)
                {
                    throw new AppRegistryKeyNotFoundException($@"Registry key HKEY_LOCAL_MACHINE\{ApplicationSubKeyPath} not found.");
                }

                // A non-string value, such as a DWORD, comes back as its ToString text, e.g. 1
                // becomes "1".
                var value = key.GetValue(_name);
                if (value == null)
                {
                    throw new AppRegistryKeyNotFoundException($@"Registry value {_name} not found in HKEY_LOCAL_MACHINE\{ApplicationSubKeyPath}.");
                }

                return value.ToString();
            }

            public string TryGetValue()
            {
                try
                {
                    using var key = Registry.LocalMachine.OpenSubKey(ApplicationSubKeyPath, false);
                    // A missing key or value gives null through the null-conditional chain; only
                    // the four exception types below become null, and others propagate.
                    return key?.GetValue(_name)?.ToString();
                }
                catch (Exception ex) when (ex is SecurityException or UnauthorizedAccessException or IOException or PlatformNotSupportedException)
                {
                    return null;
                }
            }

            public void SetValue(string value, bool useRegFileToElevatePermissions = false)
            {
                try
                {
                    // CreateSubKey opens the key or creates it when missing, so the first write on
                    // a machine without the key works when rights allow.
                    using var key = Registry.LocalMachine.CreateSubKey(ApplicationSubKeyPath, true);
                    // Null is stored as an empty string, and the kind is always REG_SZ.
                    key.SetValue(_name, value ?? string.Empty, RegistryValueKind.String);
                }
                catch (Exception ex) when (useRegFileToElevatePermissions && ex is SecurityException or UnauthorizedAccessException)
                {
                    // This runs only when the caller asked for elevation and access was refused;
                    // otherwise the exception propagates. For example, DataDir set to C:\Data
                    // gives the line "DataPath"="C:\\Data".
                    ImportElevated($"\"{_name}\"=\"{Escape(value ?? string.Empty)}\"");
                }
            }

            public void DeleteValue()
            {
                // The key is opened writable; a missing key throws, but a missing value is ignored
                // because DeleteValue is called with false.
                using var key = Registry.LocalMachine.OpenSubKey(ApplicationSubKeyPath, true);
                if (key == null)
                {
                    throw new AppRegistryKeyNotFoundException($@"Registry key HKEY_LOCAL_MACHINE\{ApplicationSubKeyPath} not found.");
                }

                key.DeleteValue(_name, false);
            }

            public bool TrySetValue(string value, bool useRegFileToElevatePermissions = false)
            {
                try
                {
                    // Any exception becomes false, including the Win32Exception that the elevated
                    // import throws after a declined prompt or a failed import.
                    SetValue(value, useRegFileToElevatePermissions);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            public bool TryDeleteValue()
            {
                try
                {
                    DeleteValue();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            /// <summary>
            /// A .reg string escapes backslashes and quotes.
            /// </summary>
            private static string Escape(string value) => value.Replace(@"\", @"\\").Replace("\"", "\\\"");

            /// <summary>
            /// Writes the line into a .reg file and has "reg import" run it elevated; a declined
            /// prompt or a failed import throws.
            /// </summary>
            private static void ImportElevated(string valueLine)
            {
                // A new GUID in the name keeps concurrent writes from sharing one file.
                var regFile = Path.Combine(Path.GetTempPath(), $"TelnoRen-{Guid.NewGuid():N}.reg");
                // The header line and the bracketed key line are the format reg import expects,
                // followed by the single value line.
                File.WriteAllText(regFile,
                                  "Windows Registry Editor Version 5.00\r\n\r\n" +
                                  $"[HKEY_LOCAL_MACHINE\\{ApplicationSubKeyPath}]\r\n" +
                                  valueLine + "\r\n");
                try
                {
                    // The runas verb needs UseShellExecute and shows the elevation prompt; if the
                    // user declines, Process.Start throws Win32Exception.
                    var startInfo = new ProcessStartInfo("reg", $"import \"{regFile}\"")
                    {
                        UseShellExecute = true,
                        Verb = "runas",
                    };

                    using var process = Process.Start(startInfo) ?? throw new Win32Exception("reg import did not start.");
                    // Waiting lets the exit code be checked and keeps the file from being deleted
                    // while reg still reads it.
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        throw new Win32Exception($"reg import ended with exit code {process.ExitCode}.");
                    }
                }
                finally
                {
                    // The temporary file is removed whether the import succeeded, failed or was
                    // declined.
                    File.Delete(regFile);
                }
            }
        }
    }
}
