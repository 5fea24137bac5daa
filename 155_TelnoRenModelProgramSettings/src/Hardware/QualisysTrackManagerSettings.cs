/*
 * Holds the connection settings for a Qualisys Track Manager server, keeping the password only in
 * encrypted form under a fixed class-level pass code.
 */
using System;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Crypto;

namespace TelnoRen.Model.ProgramSettings.Hardware
{
    public class QualisysTrackManagerSettings
    {
        private const string PassCode = "<PASS_CODE_PLACEHOLDER>";

        public QualisysTrackManagerSettings()
        {
            IsEnabled = false;
            ServerIP = string.Empty;
            Password = string.Empty;
        }

        public bool IsEnabled { get; set; }
        public string ServerIP { get; set; }
        public string Password { get; set; }

        public void ChangeAndEncryptPassword(string password)
        {
            Password = EncryptDecrypt.Encrypt(password, PassCode);
        }

        /// <summary>
        /// A null or empty stored password returns an empty string without decrypting. Any
        /// decryption failure is logged and also yields an empty string.
        /// </summary>
        public string GetDecryptedPassword()
        {
            try
            {
                return !string.IsNullOrEmpty(Password) ? EncryptDecrypt.Decrypt(Password, PassCode) : string.Empty;
            }
            catch (Exception ex)
            {
                Log.Model.Error(ex,"Failed to read password.");
                return string.Empty;
            }
        }
    }
}
