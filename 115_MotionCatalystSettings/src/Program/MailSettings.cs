/*
 * Stores mail account settings and keeps the password only in encrypted form:
 * ChangeAndEncryptPassword encrypts it with the PassCode key, and GetDecryptedPassword reverses
 * that. IsValid checks whether the chosen provider has what it needs, and goes through decryption
 * for providers other than AppDefault and Office365.
 */
using MelraLin.MotionCatalyst.DomainModel;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Crypto;
using System;

namespace MotionCatalyst.Settings.Program
{
    [Serializable]
    public class MailSettings : SettingsFile<MailSettings>
    {
        public const string PassCode = "Code";

        public MailSettings()
        {
            MailProvider = MailProvider.AppDefault;
        }

        public string Email { get; set; }

        public MailProvider MailProvider { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Password is expected to hold the encrypted text this method produces, since
        /// GetDecryptedPassword decrypts it with the same key.
        /// </summary>
        public void ChangeAndEncryptPassword(string password)
        {
            Password = EncryptDecrypt.Encrypt(password, PassCode);
        }

        public string GetDecryptedPassword()
        {
            // An empty Password returns an empty string without decrypting. A decryption failure
            // is logged and also returns empty, so callers cannot tell the two cases apart.
            try
            {
                return !string.IsNullOrEmpty(Password) ? EncryptDecrypt.Decrypt(Password, PassCode) : string.Empty;
            }
            catch (Exception e1)
            {
                Log.Model.Error(e1, "Failed to read password.");
                return string.Empty;
            }
        }

        public bool IsValid
        {
            get
            {
                switch (MailProvider)
                {
                    case MailProvider.AppDefault:
                        return true;
                    case MailProvider.Office365:
                        return !string.IsNullOrWhiteSpace(Office365AccessToken);
                    // Any other provider needs an email and a password that decrypts to non-empty
                    // text.
                    default:
                        return !string.IsNullOrEmpty(Email) && !string.IsNullOrEmpty(GetDecryptedPassword());
                }
            }
        }

        public string SMTPAddress { get; set; }

        public int Port { get; set; }

        public bool EnableSsl { get; set; }

        public string Username { get; set; }

        public byte[] Office365TokenCache { get; set; }

        public string Office365AccessToken { get; set; }

        public bool PassedTesting { get; set; }
    }
}
