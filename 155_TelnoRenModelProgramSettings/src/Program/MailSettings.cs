using TelnoRen.Common;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Crypto;

using System;

namespace TelnoRen.Model.ProgramSettings.Program {
    [Serializable]
    public class MailSettings : SettingsFile<MailSettings> {
        /// <summary>
        /// Key for EncryptDecrypt on Password. A password saved under one key will not decrypt to
        /// the same text under another.
        /// </summary>
        private const string PassCode = "Code";

        public MailSettings() {
            // AnyService makes a new, empty file count as valid; see IsValid.
            MailProvider = MailProvider.AnyService;
        }

        /// <summary> The email the mail service should login with.</summary>
        /// <value> The email address.</value>
        public string Email { get; set; }

        /// <summary>The provider that handles email serving</summary>
        /// <value>The mail provider.</value>
        public MailProvider MailProvider { get; set; }

        /// <summary>Encryped password the login should be done with.</summary>
        /// <value>The encrypted password.</value>
        public string Password { get; set; }

        public void ChangeAndEncryptPassword(string password) {
            Password = EncryptDecrypt.Encrypt(password, PassCode);
        }

        /// <summary>
        /// Never throws. A decryption failure is logged and returns an empty string, the same
        /// result as no stored password.
        /// </summary>
        public string GetDecryptedPassword() {
            try {
                if (!string.IsNullOrEmpty(Password))
                    return EncryptDecrypt.Decrypt(Password, PassCode);
                return string.Empty;
            } catch (Exception e) {
                Log.Model.Error(e, "Failed to read password.");
                return string.Empty;
            }
        }

        /// <summary>
        /// AnyService is valid without credentials. Any other provider needs an email and a
        /// password that decrypts to non-empty text. Each read decrypts again.
        /// </summary>
        public bool IsValid {
            get => (!string.IsNullOrEmpty(Email) && !string.IsNullOrEmpty(GetDecryptedPassword())) ||
                    MailProvider == MailProvider.AnyService;
        }


        /// <summary> The SMPT address to use. </summary>
        public string SMTPAddress { get; set; }

        /// <summary> The port to use when connecting to the SMTPAddress. </summary>
        public int Port { get; set; }

        /// <summary> Enables/Disables SSL on the connection. </summary>
        public bool EnableSsl { get; set; }

        /// <summary> The username to use when connecting to the SMTPAddress. </summary>
        public string Username { get; set; }

        /// <summary> True if we have successfully passed a connection test with the
        /// the server. </summary>
        public bool PassedTesting { get; set; }
    }
}
