using System;
using System.Management;
using System.Net.NetworkInformation;
using MotionCatalyst.Logging;
using iTin.Hardware.Specification;
using iTin.Hardware.Specification.Dmi.Property;
using Microsoft.Win32;
using TelnoRen.Utilities.Crypto;

namespace TelnoRen.Utilities.Licensing
{
    /// <summary>
    ///     Generates an MD5 hash of the raw unique machine identifier.
    /// </summary>
    /// <remarks>
    ///     <para>
    ///         This class provides a way to generate a unique identifier for a machine,
    ///         which is an MD5 hash of the raw unique machine identifier.
    ///     </para>
    ///     <para>
    ///         The raw unique machine identifier is generated using the machine's cryptographic GUID
    ///         and the system's BIOS identifier.
    ///     </para>
    ///     <para>
    ///         In case of any errors, an empty string is returned. Errors are logged using the
    ///         MotionCatalyst.Logging framework.
    ///     </para>
    /// </remarks>
    public static class UniqueMachineIDGenerator
    {
        /// <summary>
        /// Gets the unique machine identifier as an MD5 hash.
        /// </summary>
        /// <value>
        /// A string representing the unique machine identifier as an MD5 hash.
        /// </value>
        /// <remarks>
        /// This property returns the unique machine identifier as an MD5 hash of the raw
        /// unique machine identifier. The raw identifier is generated using the machine's
        /// cryptographic GUID and the system's BIOS identifier.
        /// </remarks>
        public static string UniqueMachineIdentifier => _uniqueMachineIdentifier.Value;

        /// <summary>
        /// Gets the unique machine identifier in raw format.
        /// </summary>
        /// <value>
        /// A string representing the unique machine identifier in raw format.
        /// </value>
        /// <remarks>
        /// This property provides access to the unique machine identifier in its raw format,
        /// which is a combination of the machine's cryptographic GUID and the system's BIOS identifier.
        /// The raw identifier is not hashed or encoded in any way and is generated only once per process.
        /// </remarks>
        public static string UniqueMachineIdentifierRaw => _uniqueMachineIdentifierRaw.Value;


        /// <summary>
        /// Lazy&lt;T&gt; builds the value once per process on first read and is thread-safe by
        /// default, so every caller sees the same string even if the firmware or registry changes
        /// later.
        /// </summary>
        private static readonly Lazy<string> _uniqueMachineIdentifierRaw =
            new(GenerateTrueUniqueMachineIdentifierRaw);

        private static readonly Lazy<string> _uniqueMachineIdentifier =
            new(GenerateTrueUniqueMachineIdentifier);

        /// <summary>
        /// Generates the true unique machine identifier.
        /// </summary>
        /// <returns>The MD5 hash of the raw machine identifier.</returns>
        private static string GenerateTrueUniqueMachineIdentifier()
        {
            // Failures never throw out of here. A failed part contributes an empty string, so the
            // hash still comes back but from different input, and the machine ID changes.
            return MD5Hash.FromString(UniqueMachineIdentifierRaw);
        }

        /// <summary>
        /// Generates the raw unique machine identifier.
        /// </summary>
        /// <returns>
        /// The raw unique machine identifier as a string.
        /// </returns>
        /// <remarks>
        /// This method combines the machine's cryptographic GUID and the system's BIOS identifier
        /// to generate the raw unique machine identifier.
        /// </remarks>
        private static string GenerateTrueUniqueMachineIdentifierRaw()
        {
            var cryptoGUID = GetMachineCryptoGuid();
            var biosID = CalculateBIOSID();

            // The two parts are joined with no separator, so order is part of the ID. Swapping
            // them or adding a delimiter changes every hash and invalidates licences issued
            // earlier.
            return cryptoGUID + biosID;
        }

        /// <summary>
        /// Calculates the BIOS identifier.
        /// </summary>
        /// <returns>
        /// The calculated BIOS identifier.
        /// </returns>
        private static string CalculateBIOSID()
        {
            // The outer catch covers both the WMI path and the SMBIOS fallback. Any other failure
            // yields an empty BIOS part, leaving the ID as the crypto GUID alone.
            try
            {
                try
                {
                    // Both the class and the instance collection are disposed on every exit,
                    // including exceptions.
                    using var win32Bios = new ManagementClass("Win32_BIOS");
                    using var managementObject = win32Bios.GetInstances();
                    // Field order matters for the hash, and the fallback below keeps the same
                    // order.
                    return managementObject.GetFirstIdentifier("Manufacturer") +
                           managementObject.GetFirstIdentifier("SMBIOSBIOSVersion") +
                           managementObject.GetFirstIdentifier("IdentificationCode") +
                           managementObject.GetFirstIdentifier("SerialNumber") +
                           managementObject.GetFirstIdentifier("ReleaseDate") +
                           managementObject.GetFirstIdentifier("Version");
                }
                catch (UnauthorizedAccessException e)
                {
                    // Only access denial switches to SMBIOS; other WMI errors fall through to the
                    // outer catch. The fallback reads values from another source, so its string
                    // can differ from the WMI one for the same machine.
                    Log.Utilities.Error(e,
                        "Unable to use WMI to generate unique machine ID, reverting to SMBIOS. If this does not happen at every startup of the application (consistently), it may lead to license issues.");
                    var biosInfo = iTin.Hardware.Specification.DMI.CreateInstance().Structures;

                    var vendor = biosInfo.GetProperty(DmiProperty.Bios.Vendor);
                    var biosVersion = biosInfo.GetProperty(DmiProperty.Bios.BiosVersion);
                    var identificationCode = biosInfo.GetProperty(DmiProperty.Bios.BiosVersion);
                    var serialNumber = biosInfo.GetProperty(DmiProperty.System.SerialNumber);
                    var releaseDate = biosInfo.GetProperty(DmiProperty.Bios.BiosReleaseDate);
                    var version = biosInfo.GetProperty(DmiProperty.Bios.BiosVersion);
                    return vendor.ToString() + biosVersion + identificationCode + serialNumber + releaseDate + version;
                }
            }
            catch (Exception exception)
            {
                Log.General.Error(exception,"failed");
            }

            return string.Empty;
        }

        /// <summary>
        /// Retrieves the cryptographic GUID of the machine from the system registry.
        /// </summary>
        /// <returns>The cryptographic GUID of the machine as a string, or an empty string on failure.</returns>
        private static string GetMachineCryptoGuid()
        {
            try
            {
                // Registry64 forces the 64-bit view, so a 32-bit process reads the same key and
                // not its redirected copy.
                var machineGuidKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                    .OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");

                // A missing key is turned into an exception so it is logged, then reported as an
                // empty string. A missing value casts to null, which concatenation treats as
                // empty.
                return machineGuidKey is not null
                    ? (string)machineGuidKey.GetValue("MachineGuid")
                    : throw new InvalidOperationException("machineGuidKey was null");
            }
            catch (Exception exception)
            {
                Log.General.Error(exception,"Failed");
            }

            return string.Empty;
        }

        /// <summary>
        /// Retrieves the MAC address of the network interface with the highest speed.
        /// </summary>
        /// <returns>
        /// The MAC address of the network interface with the highest speed, or an empty string if no suitable interface is found.
        /// </returns>
        private static string GetMacAddress()
        {
            var macAddress = string.Empty;
            // Starting at -1 lets an interface reporting speed 0 still be chosen. Ties keep the
            // first interface found, because the comparison is strict.
            var maxSpeed = -1L;
            try
            {
                foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    var tempMac = nic.GetPhysicalAddress().ToString();
                    // 12 hex characters equals a 6-byte hardware address; shorter or empty
                    // addresses are skipped.
                    if (nic.Speed <= maxSpeed || string.IsNullOrEmpty(tempMac) || tempMac.Length < 12) continue;
                    maxSpeed = nic.Speed;
                    macAddress = tempMac;
                }
            }
            catch (Exception exception)
            {
                Log.General.Error(exception,"Failed");
            }

            return macAddress;
        }
    }
}
