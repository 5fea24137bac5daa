using System.Formats.Asn1;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using global::MotionCatalyst.Logging;

namespace MelraLin.Video.MobileCamera.Security;

/// <summary>
/// Manages TLS certificates for the mobile camera QUIC server.
/// </summary>
/// <remarks>
/// Certificates are stored under
/// <c>%PROGRAMDATA%\TelnoRen\Certificates\quic-server.pfx</c>
/// </remarks>
public static class TlsCertificateManager
{
   private const string CertificateFileName = "quic-server.pfx";
   private const string CertificatePassword = "dev-only";
   private const int CertificateValidityDays = 365;

   internal static readonly PbeParameters ExportParameters =
      new(PbeEncryptionAlgorithm.Aes256Cbc, HashAlgorithmName.SHA256, iterationCount: 2000);

   // NTE_TEMPORARY_PROFILE from winerror.h.
   private const int NteTemporaryProfile = unchecked((int)0x80090024);

   /// <remarks>
   /// Mutable so tests can point the certificate at a temp directory instead of the live one
   /// under ProgramData.
   /// </remarks>
   public static string? CertificatesDirectory { get; set; }

   private static readonly TimeProvider Clock = TimeProvider.System;
   private static readonly Lock CertLock = new();

   /// <summary>
   /// Machine name used for the certificate SANs. A replaceable seam so the recovery from
   /// a machine rename can be tested, because Windows changes the real
   /// name only with a reboot.
   /// </summary>
   internal static Func<string> MachineNameProvider { get; set; } =
      () => Environment.MachineName;

   /// <summary>
   /// Loads a PFX from disk with the given key store flags. A replaceable seam so tests can
   /// fail the first load before the retry, which a real file cannot simulate.
   /// </summary>
   internal static Func<string, X509KeyStorageFlags, X509Certificate2> LoadCertificateFile { get; set; } =
      (path, flags) => X509CertificateLoader.LoadPkcs12FromFile(path, CertificatePassword, flags);

   /// <summary>
   /// Pause between a failed certificate read and the single retry. A replaceable seam so
   /// tests that exercise the retry path do not have to sit through the real pause.
   /// </summary>
   internal static TimeSpan IoRetryDelay { get; set; } = TimeSpan.FromMilliseconds(300);

   /// <summary>
   /// Gets or creates the TLS certificate for the QUIC server.
   /// </summary>
   /// <returns>X509Certificate2 for TLS server authentication.</returns>
   public static X509Certificate2 GetOrCreateCertificate()
   {
      using Lock.Scope _ = CertLock.EnterScope();

      string certPath = GetCertificatePath();

      if (File.Exists(certPath))
      {
         X509Certificate2? existingCert = LoadExistingCertificate(certPath);
         if (existingCert is not null)
         {
            // Check if certificate is still valid (not expired and not expiring soon)
            if (existingCert.NotAfter > Clock.GetLocalNow().LocalDateTime.AddDays(30))
            {
               // A certificate lacking the machine's .local SAN fails iOS's hostname
               // check, stranding paired phones on a permanent network error after a
               // machine rename or an install over an old location.
               if (HasRequiredSans(existingCert))
               {
                  return existingCert;
               }

               Log.Video.Warn("TLS certificate missing required SANs (.local), regenerating. Phones paired with the old certificate must pair again.");
            }
            else
            {
               Log.Video.Warn("TLS certificate expiring soon, regenerating. Phones paired with the old certificate must pair again.");
            }

            // The rejected instance owns its key material. It is disposed here because only the
            // newly created certificate is returned from this path.
            existingCert.Dispose();
         }
      }

      // Generate new certificate
      return CreateAndSaveCertificate(certPath);
   }

   /// <summary>
   /// Loads a persisted certificate. Null means the file is no longer usable as a TLS identity
   /// and a new one must be generated.
   /// </summary>
   private static X509Certificate2? LoadExistingCertificate(string path)
   {
      try
      {
         return LoadWithOneRetry(path, X509KeyStorageFlags.Exportable);
      }
      catch (CryptographicException ex)
      {
         // Windows on a temporary profile makes the user key store fail even with no
         // persist flags. Loading it into the machine key store keeps the server up and
         // keeps the certificate, so paired phones do not have to pair again.
         // A file that still parses as PKCS12 is real, so any other key store error
         // keeps the file and propagates instead of regenerating.
         if (ParsesWithoutTheKeyStore(path))
         {
            if (IsTemporaryProfile(ex))
            {
               return LoadIntoTheMachineKeyStore(path, ex);
            }
            Log.Video.Warn(ex, "The TLS certificate file is a valid PFX but the key store refused it. Keeping the file, because replacing it would force paired phones to pair again");
            // The file is left untouched and the caller receives the key store error.
            throw;
         }

         Log.Video.Warn(ex, "Existing TLS certificate file cannot be loaded, regenerating. Phones paired with the old certificate must pair again.");
         // Null makes the caller create a new certificate and overwrite this file.
         return null;
      }
   }

   /// <summary>
   /// True when the user key store failed because Windows logged the user on with a
   /// temporary profile.
   /// </summary>
   private static bool IsTemporaryProfile(CryptographicException ex) =>
      ex.HResult == NteTemporaryProfile;

   private static X509Certificate2 LoadIntoTheMachineKeyStore(string path, CryptographicException userStoreError)
   {
      // Exchange returns the old value, so the warning is written only on the first fallback in
      // the process, even when several calls hit the temporary profile.
      if (Interlocked.Exchange(ref _machineKeyStoreFallbackLogged, 1) == 0)
      {
         Log.Video.Warn(
            userStoreError,
            "Windows logged the user on with a temporary profile, so the user key store refused the TLS certificate's private key. Loading it into the machine key store instead");
      }

      try
      {
         return LoadWithOneRetry(path, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable);
      }
      catch (CryptographicException ex)
      {
         // The file parsed, so replacing it would force paired phones to pair again.
         // Let the failure propagate and keep the file on disk.
         Log.Video.Warn(ex, "The machine key store also refused the TLS certificate's private key. Keeping the file, because replacing it would force paired phones to pair again");
         throw;
      }
   }

   /// <summary>
   /// Loads a certificate that was just written by <see cref="CreateAndSaveCertificate"/> and
   /// so definitely parses. A failure here is the temporary profile case, which must land in
   /// the fallback rather than mark the file bad and regenerate the certificate that
   /// paired phones trust.
   /// </summary>
   private static X509Certificate2 LoadNewCertificate(string path)
   {
      try
      {
         return LoadWithOneRetry(path, X509KeyStorageFlags.Exportable);
      }
      catch (CryptographicException ex) when (IsTemporaryProfile(ex))
      {
         return LoadIntoTheMachineKeyStore(path, ex);
      }
   }

   /// <summary>
   /// Stays 0 until the first machine key store fallback, then stays 1 for the life of the process.
   /// </summary>
   private static int _machineKeyStoreFallbackLogged;

   /// <summary>
   /// Reads a PKCS12 file, retrying once after a short pause when the first attempt hits a
   /// locked or transient I/O error. Crypto failures (wrong password, malformed file,
   /// temporary profile) are deterministic, so retrying them would only double the pause.
   /// </summary>
   private static X509Certificate2 LoadWithOneRetry(string path, X509KeyStorageFlags flags)
   {
      try
      {
         // Only IOException and UnauthorizedAccessException get the retry. Every other exception
         // passes straight through.
         return LoadCertificateFile(path, flags);
      }
      // CryptographicException is deliberately not retried. Wrong password, malformed file
      // and temporary profile are deterministic.
      catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
      {
         Log.Video.Warn(ex, "Could not read the TLS certificate file, retrying once");
         using (var pause = new ManualResetEventSlim(false))
         {
            // The event is never signalled, so this only blocks for IoRetryDelay. The lock held by
            // GetOrCreateCertificate stays held during the pause.
            pause.Wait(IoRetryDelay);
         }
         // The second attempt is not guarded, so any error from it goes to the caller.
         return LoadCertificateFile(path, flags);
      }
   }

   /// <summary>
   /// True when the file is a valid PKCS12 container, checked with a key store that never
   /// touches the user profile. Used to tell a recognised file that the user store refused apart from
   /// corruption.
   /// </summary>
   private static bool ParsesWithoutTheKeyStore(string path)
   {
      try
      {
         using X509Certificate2 _ = LoadWithOneRetry(path, X509KeyStorageFlags.EphemeralKeySet);
         return true;
      }
      catch (CryptographicException)
      {
         return false;
      }
   }

   /// <summary>
   /// Builds a 2048-bit RSA self-signed server certificate and writes it atomically to path. It
   /// then returns an instance reloaded from the file, so the caller always holds what is on disk.
   /// </summary>
   private static X509Certificate2 CreateAndSaveCertificate(string path)
   {
      Log.Video.Info("Creating new TLS certificate for mobile camera QUIC server");

      using RSA rsa = RSA.Create(2048);

      var request = new CertificateRequest(
         subjectName: "CN=TelnoRen Mobile Camera, O=MelraLin, OU=Mobile Camera",
         key: rsa,
         hashAlgorithm: HashAlgorithmName.SHA256,
         padding: RSASignaturePadding.Pkcs1);

      // Add extensions - explicit Server Authentication for strict clients like Android
      request.CertificateExtensions.Add(
         new X509KeyUsageExtension(
            keyUsages: X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment,
            critical: true));

      request.CertificateExtensions.Add(
         new X509EnhancedKeyUsageExtension(
            enhancedKeyUsages: new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, // Server Authentication OID
            critical: true));

      // Subject Alternative Names for all likely connection methods
      var sanBuilder = new SubjectAlternativeNameBuilder();
      // localhost always goes in, whatever the machine name turns out to be.
      sanBuilder.AddDnsName("localhost");
      // Names are validated here because a certificate containing an invalid SAN fails entirely.
      string machineName = MachineNameProvider();
      // The bare name and its .local form are each checked on their own. An invalid name is
      // skipped with a warning, so one bad name does not block certificate creation.
      AddDnsNameIfValid(sanBuilder, machineName);
      AddDnsNameIfValid(sanBuilder, machineName + ".local");
      sanBuilder.AddIpAddress(IPAddress.Loopback);
      sanBuilder.AddIpAddress(IPAddress.IPv6Loopback);

      // Add all current local IP addresses
      foreach (var ip in GetLocalIPAddresses())
      {
         sanBuilder.AddIpAddress(ip);
      }

      request.CertificateExtensions.Add(sanBuilder.Build(critical: false));

      // Create self-signed certificate
      using var cert = request.CreateSelfSigned(
         notBefore: Clock.GetLocalNow().AddDays(-1),
         notAfter: Clock.GetLocalNow().AddDays(CertificateValidityDays));

      // Export to PFX
      byte[] certData = cert.ExportPkcs12(ExportParameters, CertificatePassword);

      // Ensure directory exists
      string? directory = Path.GetDirectoryName(path);
      if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
      {
         Directory.CreateDirectory(directory);
      }

      // Save atomically: write to a temp file in the same folder, then move it over,
      // so a reader never opens a half-written PFX.
      string tempPath = path + ".tmp";
      File.WriteAllBytes(tempPath, certData);
      // The temp file sits in the same folder, so the move replaces the target in one step. An
      // earlier leftover .tmp is simply overwritten by the write.
      File.Move(tempPath, path, overwrite: true);

      Log.Video.Info($"TLS certificate created: {path}");

      // Return a new instance loaded from the saved file
      return LoadNewCertificate(path);
   }

   /// <summary>
   /// Gets the certificate thumbprint (SHA-256 hash) for pairing verification.
   /// </summary>
   /// <returns>Hex-encoded SHA-256 thumbprint.</returns>
   public static string GetCertificateThumbprint()
   {
      // Every call goes through the lock and may regenerate the certificate. The hash covers the
      // DER bytes, so the result is always 64 uppercase hex characters.
      using var cert = GetOrCreateCertificate();
      byte[] hash = SHA256.HashData(cert.RawData);
      return Convert.ToHexString(hash);
   }

   /// <summary>
   /// Exports the public certificate for the QUIC pairing exchange.
   /// </summary>
   /// <returns>The public certificate as a DER-encoded byte array.</returns>
   public static byte[] ExportPublicCertificate()
   {
      // X509ContentType.Cert exports the public part only; the private key is never included.
      using var cert = GetOrCreateCertificate();
      return cert.Export(X509ContentType.Cert);
   }

   /// <summary>
   /// When CertificatesDirectory is null, the path falls back to
   /// CommonApplicationData\TelnoRen\Certificates.
   /// </summary>
   private static string GetCertificatePath() =>
      Path.Combine(
         CertificatesDirectory
         ?? Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "TelnoRen", "Certificates"),
         CertificateFileName);

   /// <summary>
   /// True when the certificate carries the machine's .local hostname as a DNS SAN.
   /// Without it iOS refuses the TLS handshake for the mDNS hostname and the room's
   /// camera sits on a permanent failed state.
   /// </summary>
   private static bool HasRequiredSans(X509Certificate2 cert)
   {
      string dnsName = MachineNameProvider() + ".local";
      if (!IsValidDnsName(dnsName))
      {
         // A name that cannot become a valid DNS SAN is never added at creation. Treating it as
         // present stops the certificate from being regenerated on every start.
         return true;
      }

      var san = cert.Extensions["2.5.29.17"];
      if (san is null)
      {
         return false;
      }

      // The check is a case-insensitive text search in the formatted extension, not a parse of
      // individual entries.
      return san.Format(multiLine: false)
         .Contains(dnsName, StringComparison.OrdinalIgnoreCase);
   }

   private static void AddDnsNameIfValid(SubjectAlternativeNameBuilder sanBuilder, string dnsName)
   {
      if (!IsValidDnsName(dnsName))
      {
         Log.Video.Warn($"Skipping TLS certificate SAN, not a valid DNS name: {SanitizeForLog(dnsName)}");
         return;
      }

      sanBuilder.AddDnsName(dnsName);
   }

   private static string SanitizeForLog(string value)
   {
      const int maxLength = 80;
      // A 100-character name becomes its first 80 characters followed by "...(truncated)".
      string truncated = value.Length > maxLength ? value[..maxLength] + "...(truncated)" : value;

      var sb = new System.Text.StringBuilder(truncated.Length);
      foreach (char c in truncated)
      {
         // Control characters become '?', so a machine name cannot insert line breaks into the
         // log.
         sb.Append(char.IsControl(c) ? '?' : c);
      }

      return sb.ToString();
   }

   // IdnMapping converts Unicode to Punycode and validates the labels on the way.
   // GetAscii throws only for an invalid name.
   private static bool IsValidDnsName(string dnsName)
   {
      try
      {
         // Any ArgumentException means the name is invalid. The Punycode result is discarded; only
         // validity matters here.
         new System.Globalization.IdnMapping().GetAscii(dnsName);
         return true;
      }
      catch (ArgumentException)
      {
         return false;
      }
   }

   private static List<IPAddress> GetLocalIPAddresses()
   {
      var addresses = new List<IPAddress>();

      try
      {
         var host = Dns.GetHostEntry(Dns.GetHostName());
         foreach (var ip in host.AddressList)
         {
            // Only IPv4 addresses are added. IPv6 is covered only by the loopback entry.
            if (ip.AddressFamily == AddressFamily.InterNetwork)
            {
               addresses.Add(ip);
            }
         }
      }
      catch (Exception ex)
      {
         // A resolution failure gives an empty list. The certificate then still carries the names
         // and the loopback addresses.
         Log.Video.Debug(ex, "Failed to get local IP addresses");
      }

      return addresses;
   }
}
