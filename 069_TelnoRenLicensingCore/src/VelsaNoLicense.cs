namespace TelnoRen.Licensing.Core
{
    /// <summary>
    /// The licence under its older product name: VelsaNoLicense.LicenseProducts and
    /// VelsaNoLicense.LicenseSoftwareBranding are the types of MotionCatalystLicense.
    /// </summary>
    public sealed class VelsaNoLicense : MotionCatalystLicense
    {
        private VelsaNoLicense()
        {
        }
    }
}
