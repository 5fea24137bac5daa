// Stand-in for Infralution Licensing (licence-key library): makes keys (RSA signature with the private key) and
// checks them (RSA signature with the public key of the key data the caller passes). A key is accepted only when
// its signature verifies against that key data; key data without a usable RSA key accepts no key at all.
using System;
using System.Security.Cryptography;
using System.Text;

namespace TelnoRen.Licensing.Core.Infralution
{
    /// <summary>
    /// Key layout (bytes, then written by LicenseUtilities as hex groups):
    /// serial number (2 bytes with ShortSerialNo, else 4; big-endian) | product info length (2 bytes) |
    /// product info (UTF-8) | one zero byte when needed to make the length even | RSA signature
    /// (PKCS#1 v1.5, SHA-256) over product name, product password and all bytes before the signature.
    /// </summary>
    public class EncryptedLicenseProvider
    {
        private const int InfoLengthSize = 2;

        /// <summary>
        /// Makes the key for <paramref name="productInfo"/> and <paramref name="serialNo"/>, signed with the
        /// private RSA key of <paramref name="parameters"/>. Throws CryptographicException when the key data
        /// holds no usable private key.
        /// </summary>
        public string GenerateKey(EncryptedLicenseParameters parameters, string productInfo, int serialNo)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }
            if (productInfo == null)
            {
                throw new ArgumentNullException(nameof(productInfo));
            }
            var maxSerialNo = parameters.ShortSerialNo ? ushort.MaxValue : int.MaxValue;
            if (serialNo < 0 || serialNo > maxSerialNo)
            {
                throw new ArgumentOutOfRangeException(nameof(serialNo), serialNo, "The serial number does not fit the key's serial number field.");
            }

            var info = Encoding.UTF8.GetBytes(productInfo);
            if (info.Length > ushort.MaxValue)
            {
                throw new ArgumentException("The product info is too long for a key.", nameof(productInfo));
            }

            using (var rsa = parameters.CreateGenerationKey())
            {
                var signatureLength = rsa.KeySize / 8;
                var body = BuildBody(parameters.SerialNoLength, serialNo, info, signatureLength);
                var signature = rsa.SignData(SignedData(parameters, body), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

                var key = new byte[body.Length + signature.Length];
                Buffer.BlockCopy(body, 0, key, 0, body.Length);
                Buffer.BlockCopy(signature, 0, key, body.Length, signature.Length);
                return LicenseUtilities.EncodeToText(key);
            }
        }

        /// <summary>
        /// Checks <paramref name="licenseKey"/> against the key data in <paramref name="parametersXml"/>.
        /// Returns the licence when the key's signature verifies, null when it does not (or the key is empty
        /// or cut short). A key that is not in the key text form throws FormatException; key data that holds
        /// no usable RSA key throws CryptographicException.
        /// </summary>
        public EncryptedLicense ValidateLicenseKey(string parametersXml, string licenseKey)
        {
            if (string.IsNullOrWhiteSpace(licenseKey))
            {
                return null;
            }

            var parameters = LicenseUtilities.ReadLicenseParameters(parametersXml);
            var key = LicenseUtilities.DecodeFromText(licenseKey);

            using (var rsa = parameters.CreateVerificationKey())
            {
                var signatureLength = rsa.KeySize / 8;
                var serialNoLength = parameters.SerialNoLength;
                var headerLength = serialNoLength + InfoLengthSize;
                if (key.Length < headerLength + signatureLength)
                {
                    return null;
                }

                var infoLength = (key[serialNoLength] << 8) | key[serialNoLength + 1];
                var bodyLength = BodyLength(serialNoLength, infoLength, signatureLength);
                if (key.Length != bodyLength + signatureLength)
                {
                    return null;
                }

                var body = new byte[bodyLength];
                Buffer.BlockCopy(key, 0, body, 0, bodyLength);
                var signature = new byte[signatureLength];
                Buffer.BlockCopy(key, bodyLength, signature, 0, signatureLength);

                if (!rsa.VerifyData(SignedData(parameters, body), signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                {
                    return null;
                }

                var productInfo = Encoding.UTF8.GetString(key, headerLength, infoLength);
                return new EncryptedLicense(licenseKey, productInfo);
            }
        }

        private static int BodyLength(int serialNoLength, int infoLength, int signatureLength)
        {
            var length = serialNoLength + InfoLengthSize + infoLength;
            // The text form is groups of four hex digits, so the whole key is an even number of bytes.
            return (length + signatureLength) % 2 == 0 ? length : length + 1;
        }

        private static byte[] BuildBody(int serialNoLength, int serialNo, byte[] info, int signatureLength)
        {
            var body = new byte[BodyLength(serialNoLength, info.Length, signatureLength)];
            for (var i = 0; i < serialNoLength; i++)
            {
                body[i] = (byte)(serialNo >> (8 * (serialNoLength - 1 - i)));
            }
            body[serialNoLength] = (byte)(info.Length >> 8);
            body[serialNoLength + 1] = (byte)info.Length;
            Buffer.BlockCopy(info, 0, body, serialNoLength + InfoLengthSize, info.Length);
            return body;
        }

        private static byte[] SignedData(EncryptedLicenseParameters parameters, byte[] body)
        {
            var product = parameters.ProductBytes();
            var data = new byte[product.Length + body.Length];
            Buffer.BlockCopy(product, 0, data, 0, product.Length);
            Buffer.BlockCopy(body, 0, data, product.Length, body.Length);
            return data;
        }
    }
}
