/*
 * Keys for the unsigned integer settings that IProsilicaGigEConfigurator reads, ranges, writes and
 * checks by enum value.
 */
namespace TelnoRen.Video.Prosilica.GigE
{
    /// <summary>
    /// Camera settings held as an unsigned integer value.
    /// </summary>
    public enum ProsilicaUIntValueSetting
    {
        /// <summary>
        /// Values are implicit, from 0 here to 21 at RegionHeight, so inserting or moving a member
        /// renumbers every member after it.
        /// </summary>
        ExposureValue,
        ExposureAutoMin,
        ExposureAutoMax,
        ExposureAutoTolerance,
        ExposureAutoOutliers,
        ExposureAutoRate,
        ExposureAutoTarget,
        GainValue,
        GainAutoMin,
        GainAutoMax,
        GainAutoTolerance,
        GainAutoOutliers,
        GainAutoRate,
        GainAutoTarget,
        WhiteBalanceRedValue,
        WhiteBalanceBlueValue,
        WhiteBalanceAutoRate,
        WhiteBalanceAutoTolerance,
        RegionX,
        RegionY,
        RegionWidth,
        RegionHeight
    }
}
