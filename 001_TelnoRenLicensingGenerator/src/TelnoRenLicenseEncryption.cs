/*
 * Wraps an EncryptedLicenseParameters set and turns product-info strings into license keys through
 * EncryptedLicenseProvider.GenerateKey. Instances come only from the three static factories, which
 * load the built-in XML, read an XML file, or take an existing parameters object. Each constructor
 * also stores an XML rendering in ParametersXml. Key generation draws its seed from one static
 * Random, bounded by the ShortSerialNo setting.
 */
using System;
using System.IO;
using System.Xml;
using TelnoRen.Licensing.Core.Infralution;

namespace TelnoRen.Licensing.Generator
{
  public class TelnoRenLicenseEncryption
  {
    /// <summary>
    /// Built-in parameter set used by FromDefaults. Because ShortSerialNo is False here, seeds may
    /// range up to Int32.MaxValue.
    /// </summary>
    private const string DefaultEncryptionParametersXml = @"
<EncryptedLicenseParameters>
  <ProductName>TelnoRen</ProductName>
  <ProductPassword>PRODUCT_PASSWORD_PLACEHOLDER</ProductPassword>
  <RSAKeyValue>
    <Modulus>RSA_MODULUS_PLACEHOLDER</Modulus>
    <Exponent>RSA_EXPONENT_PLACEHOLDER</Exponent>
    <P>RSA_P_PLACEHOLDER</P>
    <Q>RSA_Q_PLACEHOLDER</Q>
    <DP>RSA_DP_PLACEHOLDER</DP>
    <DQ>RSA_DQ_PLACEHOLDER</DQ>
    <InverseQ>RSA_INVERSEQ_PLACEHOLDER</InverseQ>
    <D>RSA_D_PLACEHOLDER</D>
  </RSAKeyValue>
  <DesignSignature>DESIGN_SIGNATURE_PLACEHOLDER</DesignSignature>
  <RuntimeSignature>RUNTIME_SIGNATURE_PLACEHOLDER</RuntimeSignature>
  <KeyStrength>15</KeyStrength>
  <ChecksumProductInfo>True</ChecksumProductInfo>
  <ShortSerialNo>False</ShortSerialNo>
</EncryptedLicenseParameters>";
    /// <summary>
    /// Shared by all instances, so every seed comes from one random sequence.
    /// </summary>
    private static readonly Random Random = new Random();

    private TelnoRenLicenseEncryption(string encryptionParameters)
    {
      Parameters = LicenseUtilities.ReadLicenseParameters(encryptionParameters);
        // Parsed parameters are re-serialised with WriteToString(true), whereas the object-based
        // constructor passes false.
        ParametersXml = Parameters.WriteToString(true);
    }

    private TelnoRenLicenseEncryption(XmlTextReader reader)
    {
      Parameters = LicenseUtilities.ReadLicenseParameters(reader);
        ParametersXml = Parameters.WriteToString(true);
    }

    private TelnoRenLicenseEncryption(EncryptedLicenseParameters encryptedLicenseParameters)
    {
      Parameters = encryptedLicenseParameters;
      ParametersXml = Parameters.WriteToString(false);
    }

    public EncryptedLicenseParameters Parameters { get; private set; }

    public string ParametersXml { get; private set; }

    public static TelnoRenLicenseEncryption FromDefaults()
    {
      return new TelnoRenLicenseEncryption(DefaultEncryptionParametersXml);
    }

    public static TelnoRenLicenseEncryption FromFile(FileInfo licenseEncryptionParametersFile)
    {
      // The reader is disposed only after the constructor has finished parsing, so the whole file
      // is read inside this block.
      using (var reader = new XmlTextReader(licenseEncryptionParametersFile.FullName))
      {
        return new TelnoRenLicenseEncryption(reader);
      }
    }

    public static TelnoRenLicenseEncryption FromParameters(EncryptedLicenseParameters encryptedLicenseParameters)
    {
      return new TelnoRenLicenseEncryption(encryptedLicenseParameters);
    }

    public string EncodeLicenseKey(string productInfo)
    {
      // Random.Next excludes its bound, so with ShortSerialNo set the seed falls in 0 to 65534.
      int max = Parameters.ShortSerialNo ? 65535 : Int32.MaxValue;
      int seed = Random.Next(max);

      var prov = new EncryptedLicenseProvider();
      var licenseKey = prov.GenerateKey(Parameters, productInfo, seed);

      return licenseKey;
    }

    public string[] EncodeLicenseKeys(string productInfo, int licenseCount)
    {
      // A count of zero returns null rather than an empty array, and a negative count makes the
      // array allocation throw.
      if (licenseCount == 0)
      {
        return null;
      }

      var licenseKeys = new string[licenseCount];

      int max = Parameters.ShortSerialNo ? 65535 : Int32.MaxValue;
      int seed = Random.Next(max);

      var prov = new EncryptedLicenseProvider();
      for (var i = 0; i < licenseCount; i++)
      {
        string licenseKey;
        // Keys use consecutive seeds from one random start: a start of 1000 with three keys gives
        // seeds 1000, 1001 and 1002.
        var currentSeed = seed + i;
        licenseKey = prov.GenerateKey(Parameters, productInfo, currentSeed);
        licenseKeys[i] = licenseKey;
      }

      return licenseKeys;
    }
  }
}
