namespace MelraLin.Collect.Core.ForcePlate {
    /// <summary>
    /// Result of a quick tare operation.
    /// </summary>
    public enum QuickTareResult {
        /// <summary>Feature not available on this device/SDK.</summary>
        NotSupported,

        /// <summary>Tare completed successfully.</summary>
        Succeeded,

        /// <summary>Skipped because a load was detected above threshold.</summary>
        SkippedLoadDetected,

        /// <summary>Skipped because streaming was not active.</summary>
        SkippedNotStreaming,

        /// <summary>Failed to issue the tare request.</summary>
        FailedTareRequest,

        /// <summary>Data did not settle within timeout.</summary>
        FailedTimeout,

        /// <summary>Residual load still above acceptance threshold after tare.</summary>
        FailedResidualLoad,
    }
}
