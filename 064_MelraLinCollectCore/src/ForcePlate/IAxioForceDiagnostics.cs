using System;
using System.Collections.Generic;

namespace MelraLin.Collect.Core.ForcePlate {
    /// <summary>
    /// Diagnostic interface for AxioForce devices.
    /// Exposes SDK initialization status, version, and clock synchronization state.
    /// </summary>
    public interface IAxioForceDiagnostics {
        /// <summary>
        /// Gets whether the AxioForce SDK has been successfully initialized.
        /// </summary>
        bool IsInitialized { get; }

        /// <summary>
        /// Gets whether using native C++ wrapper (true) or P/Invoke fallback (false).
        /// </summary>
        bool IsUsingNativeWrapper { get; }

        /// <summary>
        /// Gets the AxioForce SDK version string (e.g., "1.9.1.0" or "1.2.0").
        /// </summary>
        string SdkVersion { get; }

        /// <summary>
        /// Gets the current clock sync strategy name.
        /// </summary>
        string ClockSyncStrategyName { get; }

        /// <summary>
        /// Gets whether devices are clock-synchronized (timestamps are accurate).
        /// </summary>
        bool IsClockSynchronized { get; }

        /// <summary>
        /// Gets the clock offset (SDK time - system time).
        /// </summary>
        TimeSpan ClockOffset { get; }

        /// <summary>
        /// Gets the effective timestamp source ("Device Clock" or "System Clock").
        /// </summary>
        string EffectiveTimestampSource { get; }

        /// <summary>
        /// Gets diagnostic information for all connected AxioForce devices.
        /// Only available for V1.9.
        /// </summary>
        IReadOnlyList<AxioForceDeviceDiagnosticInfo> GetDeviceDiagnostics();

        /// <summary>
        /// Requests clock synchronization for a specific device (V1.9 only).
        /// </summary>
        /// <param name="deviceName">Device name (e.g., "FXP7615").</param>
        /// <returns>True if sync was requested successfully.</returns>
        bool RequestNtpSync(string deviceName);
    }
}
