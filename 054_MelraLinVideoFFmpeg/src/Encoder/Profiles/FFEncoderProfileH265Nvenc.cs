using System;
using System.Text;
using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.Video.Core;
using MelraLin.Utils.Types;

namespace MelraLin.Video.FFmpeg.Encoder.Profiles
{
    /// <summary>
    /// An NVIDIA HEVC profile that uses lookahead, so it needs a larger texture pool than the H.264
    /// profile.
    /// </summary>
    public static class FFEncoderProfileH265Nvenc
    {
        public static Size MinimumFrameDimension => new Size(164, 60);

        /// <summary>
        /// Built on first use; if "hevc_nvenc" is missing, the exception is thrown when Balanced is
        /// first read.
        /// </summary>
        static readonly Lazy<FFEncoderOptions> ProfileBalanced = new Lazy<FFEncoderOptions>(() =>
        {
            return new FFEncoderOptions(VideoAvCodecName)
            {
                MinimumFrameDimension = MinimumFrameDimension,
                LoadVideoProfile = _ =>
                {

                },
                VideoCodecParameters =
                {
                    { "preset", "p3" }, // Faster than p4/p5, hardware-optimized
                    { "no-scenecut", "1" },      // Fixed GOP for stable streaming
                    { "spatial-aq", "1" },       // Better quality in complex scenes
                    { "weighted_pred", "1" },    // Improves compression efficiency
                    { "rc", "vbr" },
                    { "b", "0" },
                    { "cq", "21" }, // Slightly lower quality target = fewer bits = faster encode
                    { "qmin", "18" },            // Lowered (from 26) to prevent N-VENC assertion crashes
                    { "qmax", "28" },            // Lowered (from 40) to prevent N-VENC assertion crashes
                    { "rc-lookahead", "32" },    // Medium-term context
                    { "aq-strength", "12" },     // Adaptive quantization
                    { "g", "25" }, // keyframe every 25 frames

                    // --- ZERO LATENCY & GOP CRITICAL ---
                    { "bf", "0" }, // No B-frames for zero latency GOP
                    { "strict_gop", "1" }, //force exact keyframe intervals (and prevent latency spike?)
                    { "nonref_p", "1" }, //permit GPU-level frame dropping during congestion while preserving keyframe/anchor-frame integrity.
                    { "profile", "main" },
                    { "tier", "high" }
                }

            };
        });

        public static FFEncoderOptions Balanced => ProfileBalanced.Value;

        public static string VideoAvCodecName => "hevc_nvenc";

    }
}
