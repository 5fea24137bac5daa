namespace MelraLin.Video.Core.Filtering
{
    /// <summary>
    /// Debug settings for GPU filtering and GraphicsSlim.
    /// These settings control DirectX debug layer and leak detection features.
    /// </summary>
    public readonly struct FilteringDebugSettings
    {
        /// <summary>
        /// Enable DirectX debug layer (D3D11_CREATE_DEVICE_DEBUG).
        /// Performance impact: 2-10x CPU overhead. Use only for debugging.
        /// </summary>
        public required bool EnableDxDebug { get; init; }

        /// <summary>
        /// Enable live objects reporting on device disposal (D3D11_RLDO_DETAIL).
        /// Performance impact: Disposal time can take 100s of ms. Disable when not needed.
        /// </summary>
        public required bool EnableDxReportLiveObjects { get; init; }

        /// <summary>
        /// Enable SharpDX Configuration.EnableObjectTracking for leak detection.
        /// </summary>
        public required bool EnableSharpDxLeakDetection { get; init; }
    }
}
