namespace TelnoRen.Video.Prosilica.GigE
{
    /// <summary>
    /// Camera settings held as a floating point value.
    /// </summary>
    public enum ProsilicaFloatValueSetting
    {
        FrameRate
    }
}
