namespace MelraLin.Collect.Core.Calibration {
    /// <summary>
    /// Skip lets a device opt out of zero-level measurement.
    /// </summary>
    public enum ZeroLevelMethod {
        Normal,
        Skip,
        // The zero is taken from the frames just before a launch, so no stored zero level is passed on (035 ForcePlateDeviceAcquisitionScope).
        FrameBeforeLaunch,
        // Replayed data is zeroed against its minimum level (035 HardwareSystemForcePlateFromData).
        Minimum,
        // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
        Hardware = 4,
        FixedLevel = 5,
        // 077 Collect: a simulated plate is zeroed from its own samples as a real one is (aliases Normal);
        // a take-driven plate replays recorded, already zeroed forces, as 064 ForcePlateStreamerDataDriven (aliases Skip).
        FirstSample = Normal,
        ZeroForce = Skip,
    }
}
