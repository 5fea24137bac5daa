using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.Video.Core;
using MelraLin.Utils.Types;

namespace MelraLin.Video.FFmpeg.Encoder.Profiles
{
    /// <summary>
    /// An NVIDIA hardware H.264 profile tuned for low latency, with a fixed GOP and no B-frames or
    /// lookahead.
    /// </summary>
    public static class FFEncoderProfile_H264_nvenc
    {
        /// <summary>
        /// The encoder may reject frames smaller than this.
        /// </summary>
        public static Size MinimumFrameDimension => new Size(164, 60);
        /// <summary>
        /// Built on first use, which also resolves the encoder at that point; if "h264_nvenc" is
        /// missing, the exception surfaces then.
        /// </summary>
        static readonly Lazy<FFEncoderOptions> _profileBalanced = new Lazy<FFEncoderOptions>(() =>
        {
            // This is a collection initializer, so the entries are added to the dictionary the
            // object already holds.
            return new FFEncoderOptions(VideoAvCodecName)
            {
                MinimumFrameDimension = MinimumFrameDimension,
                LoadVideoProfile = _ =>
                {

                },
                VideoCodecParameters =
                {
                    { "preset", "p5" },                  // best preset for realtime DVR 
                    { "no-scenecut", "1" },              // no scenecut for fixed GOP
                    { "spatial-aq", "1" },               // Enable AQ to improve detail retention in difficult scenes.
                    { "aq-strength", "15" },             // Tuned for stability. with low-latency mode
                    { "weighted_pred", "1" },            // Improves compression at zero latency cost.
                    { "coder", "cabac" },                // Superior entropy coding (especially for main/high41 profiles).
                    { "rc-lookahead", "0" },             // Disable lookahead for zero latency
                    { "rc", "vbr" },                     // variable bit rate control
                    { "b", "0" },                        // disables bitrate target
                    { "cq", "26" },                      //50mb.4k.30fps. bitrate-less quality target (very close to CRF of x264). lowered from 28
                    { "qmin", "26" },                    // prevent over-aggressive compression
                    { "qmax", "40" },                    // prevent 'screaming sawtooth' in fast motion
                    { "b_ref_mode", "disabled" },        //force P-Frames
                    { "strict_gop", "1" },               //force exact keyframe intervals (and prevent latency spike?)
                    { "nonref_p", "1" },                 //permit GPU-level frame dropping during congestion while preserving keyframe/anchor-frame integrity.
                    { "g", "20" },                       //keyframe every 20 frames
                    { "bf", "0" },                      //zero b-frames
                }
            };
        });

        public static FFEncoderOptions Balanced => _profileBalanced.Value;

        public static string VideoAvCodecName => "h264_nvenc";

    }
}
