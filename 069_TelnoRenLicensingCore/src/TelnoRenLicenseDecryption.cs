namespace TelnoRen.Licensing
{
    /// <summary>
    /// The key data licence keys are checked with: the public part of the generator's parameters
    /// (TelnoRenLicenseEncryption), which the licence-key provider verifies each key against.
    /// </summary>
    public class TelnoRenLicenseDecryption
    {
        private const string DefaultDecryptionParametersXml = @"
<EncryptedLicenseParameters>
  <ProductName>TelnoRen</ProductName>
  <ProductPassword>PRODUCT_PASSWORD_PLACEHOLDER</ProductPassword>
  <RSAKeyValue>
    <Modulus>RSA_MODULUS_PLACEHOLDER</Modulus>
    <Exponent>RSA_EXPONENT_PLACEHOLDER</Exponent>
  </RSAKeyValue>
  <DesignSignature>DESIGN_SIGNATURE_PLACEHOLDER</DesignSignature>
  <RuntimeSignature>RUNTIME_SIGNATURE_PLACEHOLDER</RuntimeSignature>
  <KeyStrength>15</KeyStrength>
  <ChecksumProductInfo>True</ChecksumProductInfo>
  <ShortSerialNo>False</ShortSerialNo>
</EncryptedLicenseParameters>";

        private TelnoRenLicenseDecryption(string parametersXml)
        {
            ParametersXml = parametersXml;
        }

        /// <summary>
        /// The parameter XML handed to EncryptedLicenseProvider.ValidateLicenseKey.
        /// </summary>
        public string ParametersXml { get; private set; }

        public static TelnoRenLicenseDecryption FromDefaults()
        {
            return new TelnoRenLicenseDecryption(DefaultDecryptionParametersXml);
        }
    }
}
