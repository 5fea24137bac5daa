namespace TelnoRen.Licensing
{
    public enum LicenseStatus
    {
        LicenseInvalid,
        LicenseValid,
        RemoteError,
        /// <summary>
        /// The licence was replaced (110 LicensedProductModel then follows the next LicenseChanged);
        /// no verifier reports it yet.
        /// </summary>
        Updated
    }

    /// <summary>
    /// Message may be empty when Status is LicenseValid.
    /// </summary>
    public struct LicenseVerification
    {
        public LicenseStatus Status;
        public string Message;
    }
    /// <summary>
    /// Tells whether the last check used a fresh or cached server reply.
    /// </summary>
    public enum RemoteVerificationStateEnum
    {
        NoResponse,
        UsingStoredResponse,
        ReceivedResponse
    }
}
