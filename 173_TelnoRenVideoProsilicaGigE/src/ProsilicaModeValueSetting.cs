namespace TelnoRen.Video.Prosilica.GigE
{
    /// <summary>
    /// Camera settings that take one of a list of named values.
    /// </summary>
    public enum ProsilicaModeValueSetting
    {
        ExposureMode,
        ExposureAutoAlgorithmMode,
        GainMode,
        WhiteBalance,
        PixelFormat,
        EdgeFilter
    }
}
