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
        // Names 110 Gui/PreferredDataBoxLayoutForViewPort uses (from the system state). ToString may
        // print an alias.
        Live = Capture,
        Replay = Playback,
        /// <summary>A pinned take beside the capture.</summary>
        Pinned = Capture + 1,
    }
}
