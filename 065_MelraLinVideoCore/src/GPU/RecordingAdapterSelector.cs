/*
 * Turns a vendor setting string and an encoder's codec name into an optional adapter identity,
 * then into a DXGI Adapter through the topology service. Parsing feeds identity selection, and the
 * two adapter getters resolve only when an identity was found. A null identity or adapter means
 * the default DXGI adapter is used. Each public method falls back to GpuTopologyService.Default
 * when no topology service is passed in.
 */
using MelraLin.Video.Core.Encoding;
using MotionCatalyst.Logging;
using SharpDX.DXGI;
using System;

namespace MelraLin.Video.Core.GPU
{
    /// <summary>
    /// Resolves <see cref="AdapterVendorPreference"/> to concrete adapter data via a
    /// <see cref="IGpuTopologyService"/> instance (defaults to <see cref="GpuTopologyService.Default"/>).
    ///
    /// <para>Two resolution modes:</para>
    /// <list type="bullet">
    ///   <item>
    ///     <see cref="GetIdentity(string, IGpuTopologyService)"/> /
    ///     <see cref="GetAdapter(string, IGpuTopologyService)"/> — preference-only.
    ///     For <c>.NET ConceptualCaptureInput</c> (cross-process sharing path).
    ///     Returns null when the preferred vendor is absent.
    ///   </item>
    ///   <item>
    ///     <see cref="GetIdentityForEncoder"/> / <see cref="GetAdapterForEncoder"/> — encoder-aware.
    ///     For <c>Recorder</c>. An explicit vendor preference (nvidia / intel / amd) wins;
    ///     "default" uses the default DXGI adapter. Otherwise, when the encoder is
    ///     hardware-pinned (NVENC / QSV / AMF), pins to the matching vendor — a
    ///     mismatch routes encode to a different vendor's engine, leaving the
    ///     matching one idle.
    ///   </item>
    /// </list>
    /// </summary>
    public static class RecordingAdapterSelector
    {
        /// <summary>
        /// Lower-cases with the invariant culture, so "NVIDIA" and "Nvidia" both give Nvidia; null,
        /// empty and "auto" give Auto. Spaces are not trimmed, so " amd" is unknown and goes
        /// through FallbackWithWarning to Auto.
        /// </summary>
        public static AdapterVendorPreference ParsePreference(string? s) => s?.ToLowerInvariant() switch
        {
            null or "" or "auto" => AdapterVendorPreference.Auto,
            "nvidia" => AdapterVendorPreference.Nvidia,
            "intel" => AdapterVendorPreference.Intel,
            "amd" => AdapterVendorPreference.Amd,
            "default" => AdapterVendorPreference.Default,
            _ => FallbackWithWarning(s),
        };

        /// <summary>
        /// Runs case-insensitive substring tests in the order nvenc, qsv, amf: "h264_nvenc" gives
        /// Nvidia and "hevc_amf" gives Amd. A software codec such as "libx264", null options or an
        /// empty name give Default.
        /// </summary>
        public static AdapterVendorPreference GetVendorForEncoder(IVideoEncoderOptions? encoderOptions)
        {
            var codec = encoderOptions?.VideoAvCodecName;
            if (string.IsNullOrEmpty(codec))
                return AdapterVendorPreference.Default;
            if (codec.Contains("nvenc", StringComparison.OrdinalIgnoreCase))
                return AdapterVendorPreference.Nvidia;
            if (codec.Contains("qsv", StringComparison.OrdinalIgnoreCase))
                return AdapterVendorPreference.Intel;
            if (codec.Contains("amf", StringComparison.OrdinalIgnoreCase))
                return AdapterVendorPreference.Amd;
            return AdapterVendorPreference.Default;
        }

        public static AdapterIdentity? GetIdentityForEncoder(
            IVideoEncoderOptions? encoderOptions,
            string? vendorSetting,
            IGpuTopologyService? topology = null)
        {
            topology ??= GpuTopologyService.Default;
            var pref = ParsePreference(vendorSetting);

            // An explicit vendor ignores the codec, even when the two disagree. If no matching
            // adapter exists, the method only logs a warning and returns null, the same result as
            // Default.
            switch (pref)
            {
                case AdapterVendorPreference.Nvidia:
                case AdapterVendorPreference.Intel:
                case AdapterVendorPreference.Amd:
                {
                    var id = topology.SelectForVendor(pref);
                    if (!id.HasValue)
                    {
                        Log.Video.Warn(
                            $"Recording adapter preference '{pref}' requested but no matching adapter present; " +
                            $"encoder={encoderOptions?.VideoAvCodecName ?? "(null)"} — falling back to default DXGI adapter");
                    }
                    return id;
                }
                case AdapterVendorPreference.Default:
                    return null;
                // Auto, and any enum value not listed above, follows the codec; a codec with no
                // vendor tag returns null without querying the topology.
                case AdapterVendorPreference.Auto:
                default:
                {
                    var encoderVendor = GetVendorForEncoder(encoderOptions);
                    if (encoderVendor == AdapterVendorPreference.Default)
                        return null;

                    var id = topology.SelectForVendor(encoderVendor);
                    if (!id.HasValue)
                    {
                        Log.Video.Warn(
                            $"Encoder '{encoderOptions?.VideoAvCodecName}' requires a {encoderVendor} adapter but none is present; " +
                            $"falling back to default DXGI adapter — encoder init may fail");
                    }
                    return id;
                }
            }
        }

        /// <summary>
        /// Passes every preference, including Auto and Default, straight to SelectForVendor with no
        /// encoder check and no warning, so the topology service decides what those two values
        /// select.
        /// </summary>
        public static AdapterIdentity? GetIdentity(string? vendorPreferenceString, IGpuTopologyService? topology = null)
        {
            topology ??= GpuTopologyService.Default;
            var pref = ParsePreference(vendorPreferenceString);
            return topology.SelectForVendor(pref);
        }

        public static Adapter? GetAdapterForEncoder(
            IVideoEncoderOptions? encoderOptions,
            string? vendorSetting,
            IGpuTopologyService? topology = null)
        {
            // Defaulting here as well keeps identity selection and ResolveAdapter on the same
            // topology instance; no adapter is resolved when the identity is null.
            topology ??= GpuTopologyService.Default;
            var id = GetIdentityForEncoder(encoderOptions, vendorSetting, topology);
            return id.HasValue ? topology.ResolveAdapter(id.Value) : null;
        }

        public static Adapter? GetAdapter(string? vendorPreferenceString, IGpuTopologyService? topology = null)
        {
            topology ??= GpuTopologyService.Default;
            var id = GetIdentity(vendorPreferenceString, topology);
            return id.HasValue ? topology.ResolveAdapter(id.Value) : null;
        }

        /// <summary>
        /// Logs the raw setting and returns Auto, so an unrecognised value behaves like an empty
        /// setting.
        /// </summary>
        private static AdapterVendorPreference FallbackWithWarning(string? s)
        {
            Log.Video.Warn($"Unknown RecordingAdapterVendor setting '{s}' — falling back to auto");
            return AdapterVendorPreference.Auto;
        }
    }
}
