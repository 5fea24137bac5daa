// Stand-in for Xceed.Utils (Xceed's shared utility library): the licence base class the theme licences derive from.
// No key is made or accepted here: an empty key leaves the product unlicensed (no licence object),
// any other key cannot be verified by this stand-in and is reported as invalid.
using System;

namespace Xceed.Utils.Licensing
{
  public enum LicenseProduct
  {
    WPFToolkit,
    WpfThemes
  }

  public sealed class VersionNumber
  {
    public VersionNumber( string version )
    {
      Version parsed = Version.Parse( version );
      this.Major = parsed.Major;
      this.Minor = parsed.Minor;
    }

    public VersionNumber( int major, int minor )
    {
      this.Major = major;
      this.Minor = minor;
    }

    public int Major { get; private set; }
    public int Minor { get; private set; }

    public override string ToString()
    {
      return this.Major + "." + this.Minor;
    }
  }

  public abstract class XceedLicense
  {
    public class ProductVersion
    {
      public ProductVersion( LicenseProduct product, VersionNumber minimum, VersionNumber maximum )
      {
        this.Product = product;
        this.Minimum = minimum;
        this.Maximum = maximum;
      }

      public LicenseProduct Product { get; private set; }
      public VersionNumber Minimum { get; private set; }
      public VersionNumber Maximum { get; private set; }
    }

    protected XceedLicense()
    {
    }

    public string LicenseKey { get; private set; }

    public bool IsFromRegistry { get; private set; }

    public void Initialize( string licenseKey, Type licenserType )
    {
      if( string.IsNullOrEmpty( licenseKey ) )
      {
        this.LicenseKey = string.Empty;
        return;
      }

      // No key data ships with this stand-in, so no key can be verified against AllowedVersions.
      this.ThrowKeyInvalid();
    }

    protected abstract void ThrowNoKeyInCodeAndRegistry();
    protected abstract void ThrowKeyInvalid();
    protected abstract void ThrowKeyInvalidProductVersion();
    protected abstract void ThrowTrialKeyExpired();
    protected abstract ProductVersion[] AllowedVersions { get; }
    protected abstract Type LicenseeType { get; }
  }
}
