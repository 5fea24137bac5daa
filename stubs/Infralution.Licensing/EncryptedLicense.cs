// Stand-in for Infralution Licensing (licence-key library): a licence whose key has been verified against the key data.
namespace TelnoRen.Licensing.Core.Infralution
{
    /// <summary>
    /// A licence key that verified, with the product info it carries.
    /// </summary>
    public class EncryptedLicense
    {
        internal EncryptedLicense(string licenseKey, string productInfo)
        {
            LicenseKey = licenseKey;
            ProductInfo = productInfo;
        }

        /// <summary>
        /// The key text as it was given to the provider.
        /// </summary>
        public string LicenseKey { get; }

        /// <summary>
        /// The product info that the key's maker signed into the key.
        /// </summary>
        public string ProductInfo { get; }
    }
}
