namespace MotionCatalyst.Settings.Program
{
    public enum StationSwitchMode
    {
        /// <summary>
        /// The values are explicit, so stored numbers keep their meaning if members are reordered.
        /// </summary>
        Manual = 0,
        Handedness = 1,
        // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
        Automatic = Handedness,
        AutomaticOnLeftyToggle = Handedness,
    }
}
