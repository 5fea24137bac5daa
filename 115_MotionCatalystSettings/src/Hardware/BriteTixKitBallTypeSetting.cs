namespace MotionCatalyst.Settings.Hardware
{
    public enum BriteTixKitBallTypeSetting
    {
        /// <summary>
        /// Range is value 0 and is the default.
        /// </summary>
        Range,
        Premium,
        TitleistRct,
        // The device's own ball types, which the KIT receiver reads and writes one to one.
        Rubber,
        RcnBall,
        Urethane
    }
}
