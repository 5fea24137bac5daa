namespace MelraLin.Video.MobileCamera.Security;

using System.Security.Cryptography;
using global::MotionCatalyst.Logging;

/// <summary>
/// Manages pairing settings for mobile camera connections
/// </summary>
public sealed class PairingSettings
{
    private readonly Lock _syncRoot = new();
    private string? _activePairingCode;
    private DateTime? _pairingCodeExpiry;

    /// <summary>
    /// Gets or sets the pairing mode
    /// </summary>
    public PairingMode Mode { get; set; } = PairingMode.RequireCode;

    /// <summary>
    /// Generates a new random pairing code
    /// </summary>
    /// <param name="validityMinutes">How long the code remains valid (default: 5 minutes)</param>
    /// <returns>The generated 6-digit pairing code</returns>
    public string GeneratePairingCode(int validityMinutes = 5)
    {
        lock (_syncRoot)
        {
            // The lower bound of 100000 keeps the code at six digits without zero padding.
            _activePairingCode = RandomNumberGenerator.GetInt32(100000, 999999).ToString();
            // A validityMinutes of zero or less gives an expiry at or before now, so the code
            // fails the first later validation.
            _pairingCodeExpiry = DateTime.UtcNow.AddMinutes(validityMinutes);
            Log.Video.Info($"Generated pairing code (valid for {validityMinutes} minutes)");
            return _activePairingCode;
        }
    }

    /// <summary>
    /// Validates a pairing code
    /// </summary>
    /// <param name="code">The code to validate</param>
    /// <returns>True if the code is valid</returns>
    public bool ValidatePairingCode(string code)
    {
        lock (_syncRoot)
        {
            if (string.IsNullOrEmpty(_activePairingCode))
            {
                Log.Video.Debug("No active pairing code");
                return false;
            }

            // An expired code is cleared here, so later calls report no active code instead of
            // rechecking expiry.
            if (_pairingCodeExpiry.HasValue && DateTime.UtcNow > _pairingCodeExpiry.Value)
            {
                Log.Video.Debug("Pairing code expired");
                ClearPairingCode();
                return false;
            }

            // Ordinal, exact comparison. A null code never equals the stored non-empty code.
            var isValid = string.Equals(code, _activePairingCode, StringComparison.Ordinal);
            if (isValid)
            {
                Log.Video.Info("Pairing code validated successfully");
                // Makes the code single use. ClearPairingCode takes _syncRoot again, which Lock
                // allows on the same thread.
                ClearPairingCode(); // Invalidate after successful use
            }
            else
            {
                Log.Video.Warn($"Invalid pairing code: {code}");
            }

            return isValid;
        }
    }

    /// <summary>
    /// Validates the QR code token presented by a mobile client.
    /// </summary>
    /// <remarks>
    /// The token must start with the first 16 characters of the TLS
    /// certificate thumbprint (compared case-insensitively).
    /// </remarks>
    public bool ValidateQrCodeToken(string token)
    {
        if (string.IsNullOrEmpty(token)) return false;
        var thumbprint = TlsCertificateManager.GetCertificateThumbprint();
        // Slicing to 16 throws if the thumbprint is shorter. A token from GenerateQrCodeToken
        // starts with 32 thumbprint characters, so it passes.
        var valid = token.StartsWith(thumbprint[..16], StringComparison.OrdinalIgnoreCase);
        if (valid) Log.Video.Info("QR code token validated successfully");
        return valid;
    }

    /// <summary>
    /// Issues a QR code token made of the first 32 characters of the TLS
    /// cert thumbprint and the current Unix time in seconds.
    /// </summary>
    public string GenerateQrCodeToken()
    {
        var thumbprint = TlsCertificateManager.GetCertificateThumbprint();
        var nonce = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        return $"{thumbprint[..32]}:{nonce}";
    }

    /// <summary>
    /// Checks if pairing mode requires a code
    /// </summary>
    public bool RequiresPairingCode => Mode == PairingMode.RequireCode;

    /// <summary>
    /// Gets the currently active pairing code (for display)
    /// </summary>
    public string? ActivePairingCode
    {
        get
        {
            lock (_syncRoot)
            {
                // Expiry is also applied here, so the displayed code is never one that validation
                // would reject as expired.
                if (_pairingCodeExpiry.HasValue && DateTime.UtcNow > _pairingCodeExpiry.Value)
                {
                    ClearPairingCode();
                }
                return _activePairingCode;
            }
        }
    }

    /// <summary>
    /// Clears the active pairing code
    /// </summary>
    public void ClearPairingCode()
    {
        lock (_syncRoot)
        {
            _activePairingCode = null;
            _pairingCodeExpiry = null;
        }
    }
}
