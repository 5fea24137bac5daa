namespace MotionCatalyst.Settings.Hardware
{
    public enum BriteTixKitBallTypeSetting
    {
        /// <summary>
        /// Range is value 0 and is the default.
        /// </summary>
        Range,
        Premium,
        TitleistRct
    }
}
