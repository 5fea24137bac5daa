namespace MelraLin.Collect.Core.Calibration {
    /// <summary>
    /// Skip lets a device opt out of zero-level measurement.
    /// </summary>
    public enum ZeroLevelMethod {
        Normal,
        Skip,
    }
}
