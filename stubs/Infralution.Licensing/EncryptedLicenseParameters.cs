// Stand-in for Infralution Licensing (licence-key library): the key data of a product (name, password, RSA key, key options).
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Xml.Linq;

namespace TelnoRen.Licensing.Core.Infralution
{
    /// <summary>
    /// The key data keys are made and checked with, as read from an &lt;EncryptedLicenseParameters&gt; document.
    /// The RSA key is kept as text and only turned into a key when a key is signed or checked, so key data
    /// that holds no usable key can still be read and written, but never signs or verifies anything.
    /// </summary>
    public class EncryptedLicenseParameters
    {
        internal const string RootElement = "EncryptedLicenseParameters";
        private static readonly string[] PublicKeyElements = { "Modulus", "Exponent" };
        private static readonly string[] PrivateKeyElements = { "P", "Q", "DP", "DQ", "InverseQ", "D" };

        internal string ProductName { get; set; }
        internal string ProductPassword { get; set; }
        internal XElement RsaKeyValue { get; set; }
        internal string DesignSignature { get; set; }
        internal string RuntimeSignature { get; set; }
        internal int KeyStrength { get; set; }
        internal bool ChecksumProductInfo { get; set; }

        /// <summary>
        /// Serial numbers of keys are 0..65535 (two bytes) instead of a full int (four bytes).
        /// </summary>
        public bool ShortSerialNo { get; set; }

        internal int SerialNoLength => ShortSerialNo ? 2 : 4;

        /// <summary>
        /// Writes the key data as an &lt;EncryptedLicenseParameters&gt; document. Without
        /// <paramref name="includeGenerationKey"/> only the public part of the RSA key is written: enough to
        /// check keys, not to make them.
        /// </summary>
        public string WriteToString(bool includeGenerationKey)
        {
            var rsa = new XElement("RSAKeyValue");
            if (RsaKeyValue != null)
            {
                foreach (var element in RsaKeyValue.Elements())
                {
                    if (includeGenerationKey || Array.IndexOf(PublicKeyElements, element.Name.LocalName) >= 0)
                    {
                        rsa.Add(new XElement(element));
                    }
                }
            }

            var root = new XElement(RootElement,
                new XElement("ProductName", ProductName),
                new XElement("ProductPassword", ProductPassword),
                rsa,
                new XElement("DesignSignature", DesignSignature),
                new XElement("RuntimeSignature", RuntimeSignature),
                new XElement("KeyStrength", KeyStrength.ToString(CultureInfo.InvariantCulture)),
                new XElement("ChecksumProductInfo", ChecksumProductInfo ? "True" : "False"),
                new XElement("ShortSerialNo", ShortSerialNo ? "True" : "False"));
            return root.ToString();
        }

        internal static EncryptedLicenseParameters FromXml(XElement root)
        {
            if (root == null || root.Name.LocalName != RootElement)
            {
                throw new FormatException("The licence parameters are not an <" + RootElement + "> document.");
            }

            return new EncryptedLicenseParameters
            {
                ProductName = (string)root.Element("ProductName"),
                ProductPassword = (string)root.Element("ProductPassword"),
                RsaKeyValue = root.Element("RSAKeyValue"),
                DesignSignature = (string)root.Element("DesignSignature"),
                RuntimeSignature = (string)root.Element("RuntimeSignature"),
                KeyStrength = ReadInt(root, "KeyStrength"),
                ChecksumProductInfo = ReadBool(root, "ChecksumProductInfo"),
                ShortSerialNo = ReadBool(root, "ShortSerialNo"),
            };
        }

        /// <summary>
        /// The RSA key that checks keys. Throws CryptographicException when the key data holds no usable key.
        /// </summary>
        internal RSA CreateVerificationKey()
        {
            return CreateKey(PublicKeyElements);
        }

        /// <summary>
        /// The RSA key that signs keys (needs the private part). Throws CryptographicException when the key
        /// data holds no usable private key.
        /// </summary>
        internal RSA CreateGenerationKey()
        {
            return CreateKey(PublicKeyElements, PrivateKeyElements);
        }

        /// <summary>
        /// What a key's signature covers besides the key's own bytes: a key belongs to one product and password.
        /// </summary>
        internal byte[] ProductBytes()
        {
            return System.Text.Encoding.UTF8.GetBytes((ProductName ?? string.Empty) + "\n" + (ProductPassword ?? string.Empty) + "\n");
        }

        private RSA CreateKey(params string[][] elementGroups)
        {
            var parameters = new RSAParameters();
            foreach (var group in elementGroups)
            {
                foreach (var name in group)
                {
                    var value = ReadKeyPart(name);
                    switch (name)
                    {
                        case "Modulus": parameters.Modulus = value; break;
                        case "Exponent": parameters.Exponent = value; break;
                        case "P": parameters.P = value; break;
                        case "Q": parameters.Q = value; break;
                        case "DP": parameters.DP = value; break;
                        case "DQ": parameters.DQ = value; break;
                        case "InverseQ": parameters.InverseQ = value; break;
                        case "D": parameters.D = value; break;
                    }
                }
            }

            var rsa = RSA.Create();
            try
            {
                rsa.ImportParameters(parameters);
                return rsa;
            }
            catch
            {
                rsa.Dispose();
                throw;
            }
        }

        private byte[] ReadKeyPart(string name)
        {
            var text = (string)RsaKeyValue?.Element(name);
            if (string.IsNullOrWhiteSpace(text))
            {
                throw new CryptographicException("The licence parameters hold no RSA " + name + ".");
            }

            try
            {
                return Convert.FromBase64String(text.Trim());
            }
            catch (FormatException e)
            {
                throw new CryptographicException("The RSA " + name + " of the licence parameters is not a key value.", e);
            }
        }

        private static int ReadInt(XElement root, string name)
        {
            var text = (string)root.Element(name);
            return string.IsNullOrWhiteSpace(text) ? 0 : int.Parse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        private static bool ReadBool(XElement root, string name)
        {
            var text = (string)root.Element(name);
            return !string.IsNullOrWhiteSpace(text) && bool.Parse(text.Trim());
        }
    }
}
