namespace MotionCatalyst.Settings.Gui
{
    public enum DataBoxMode
    {
        /// <summary>
        /// Undefined is value 0 and is the default when nothing has been chosen.
        /// </summary>
        Undefined,
        Playback,
        Capture,
    }
}
