// Stand-in for Infralution Licensing (licence-key library): reading key data and the text form of keys.
using System;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace TelnoRen.Licensing.Core.Infralution
{
    public static class LicenseUtilities
    {
        /// <summary>
        /// Reads key data from the text of an &lt;EncryptedLicenseParameters&gt; document.
        /// </summary>
        public static EncryptedLicenseParameters ReadLicenseParameters(string parametersXml)
        {
            if (parametersXml == null)
            {
                throw new ArgumentNullException(nameof(parametersXml));
            }

            return EncryptedLicenseParameters.FromXml(XElement.Parse(parametersXml.Trim()));
        }

        /// <summary>
        /// Reads key data from a reader placed before or on an &lt;EncryptedLicenseParameters&gt; element.
        /// </summary>
        public static EncryptedLicenseParameters ReadLicenseParameters(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            reader.MoveToContent();
            return EncryptedLicenseParameters.FromXml(XElement.Load(reader));
        }

        /// <summary>
        /// Turns the text form of a key (hex digits in groups of four joined by dashes) back into its bytes.
        /// Dashes and white space are ignored; anything else that is not a hex digit, or an odd number of
        /// digits, throws FormatException.
        /// </summary>
        public static byte[] DecodeFromText(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            var digits = new StringBuilder(text.Length);
            foreach (var c in text)
            {
                if (c != '-' && !char.IsWhiteSpace(c))
                {
                    digits.Append(c);
                }
            }

            return Convert.FromHexString(digits.ToString());
        }

        /// <summary>
        /// The text form of a key: upper-case hex digits in groups of four joined by dashes.
        /// </summary>
        internal static string EncodeToText(byte[] data)
        {
            var hex = Convert.ToHexString(data);
            var text = new StringBuilder(hex.Length + hex.Length / 4);
            for (var i = 0; i < hex.Length; i += 4)
            {
                if (i > 0)
                {
                    text.Append('-');
                }
                text.Append(hex, i, Math.Min(4, hex.Length - i));
            }
            return text.ToString();
        }
    }
}
