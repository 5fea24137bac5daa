namespace MotionCatalyst.Settings.Capture
{
    /// <summary>
    /// UI-facing capture routing selection. <see cref="Auto"/> prefers exact-file routing when the machine is capable,
    /// while the forced modes preserve the direct override behavior.
    /// </summary>
    public enum CaptureRoutingModeSetting
    {
        /// <summary>
        /// Auto is the first member, value 0, so it is the default when nothing is set.
        /// </summary>
        Auto,
        ForceLegacy,
        ForceExact,
        // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
        Automatic = Auto,
        Active = ForceLegacy,
        MultiStationCapture = ForceExact,
        ShadowCapture = 3,
    }
}
