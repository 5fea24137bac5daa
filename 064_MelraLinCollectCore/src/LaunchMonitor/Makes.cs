namespace MelraLin.Collect.Core.LaunchMonitor {
    /// <summary>
    /// Launch monitor makes that are reported under their own name in a device's metadata.
    /// </summary>
    public enum Makes {
        Bushnell
    }
}
