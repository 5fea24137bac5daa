using MotionCatalyst.Logging;
using TelnoRen.Utilities.Crypto;

namespace MotionCatalyst.Settings.Hardware;

/// <summary>
/// QualisysTrackManager settings
/// </summary>
public sealed class QualisysTrackManagerSettings
{
    private const string PassCode = "<PASSCODE>";

    /// <summary>
    /// Default ctor
    /// </summary>
    public QualisysTrackManagerSettings()
    {
        IsEnabled = false;
        ServerIP = string.Empty;
        Password = string.Empty;
    }

    /// <summary>
    /// QualisysTrackManager enabled/disabled
    /// </summary>
    public bool IsEnabled { get; set; }

    /// <summary>
    /// Ip address of server
    /// </summary>
    public string ServerIP { get; set; }

    /// <summary>
    /// Password if using remote server
    /// </summary>
    public string Password { get; set; }

    /// <summary>
    /// Change the password and encrypt it
    /// </summary>
    /// <param name="password"></param>
    public void ChangeAndEncryptPassword(string password)
    {
        // Password always holds the encrypted form, so setting Password directly skips encryption.
        Password = EncryptDecrypt.Encrypt(password, PassCode);
    }

    public string GetDecryptedPassword()
    {
        try
        {
            // An empty stored password returns empty without calling Decrypt.
            return !string.IsNullOrEmpty(Password)
                ? EncryptDecrypt.Decrypt(Password, PassCode)
                : string.Empty;
        }
        catch (System.Exception e)
        {
            // A failed decryption is logged and treated as no password, so callers never receive
            // an exception from here.
            Log.Model.Error(e, "Failed to read password.");
            return string.Empty;
        }
    }
}
