/*
 * Builds MPEG-4 video with MP3 audio options from a settings struct. Two preset settings values
 * each back a lazily created options object, and GenerateProfile turns settings into string
 * parameters plus a callback. That callback writes each non-null setting into the native codec
 * context, so unset fields keep their existing values. Qscale is scaled before it is stored as
 * global quality, and it also switches on fixed-quantizer mode.
 */
using UnitsNet;
using UnitsNet.Units;
using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.Video.Core;
using MelraLin.Utils.Types;

namespace MelraLin.Video.FFmpeg.Encoder.Profiles
{

    public static class FFEncoderProfile_Mpeg4
    {
        public static Size MinimumFrameDimension => new Size(64, 64);

        /// <summary>
        /// Fast preset: simple macroblock decision, no B-frames, a keyframe every 30 frames, and a
        /// quantizer range of 2 to 25.
        /// </summary>
        public static readonly Mpeg4Settings Settings_Fast = new Mpeg4Settings()
        {
            MacroBlockDecisionAlgorithm = MacroBlockDecisionAlgorithmEnum.Simple,
            MaxBFrames = 0,
            GopSize = 30,
            Qmax = 25,
            Qmin = 2,
            Qscale = 6
        };

        /// <summary>
        /// Balanced preset: rate-distortion macroblock decision with four motion vectors, a
        /// keyframe every 20 frames, and a quantizer range of 5 to 40; both presets use Qscale 6.
        /// </summary>
        public static readonly Mpeg4Settings Settings_Balanced = new Mpeg4Settings()
        {
            MacroBlockDecisionAlgorithm = MacroBlockDecisionAlgorithmEnum.BestRateDistortion,
            Use4MotionVectors = true,
            MaxBFrames = 0,
            GopSize = 20,
            Qmax = 40,
            Qmin = 5,
            Qscale = 6
        };
        static readonly Lazy<FFEncoderOptions> _profileFast = new Lazy<FFEncoderOptions>(
            () => GenerateProfile(Settings_Fast));
        static readonly Lazy<FFEncoderOptions> _profileBalanced = new Lazy<FFEncoderOptions>(
            () => GenerateProfile(Settings_Balanced));

        public static FFEncoderOptions Balanced => _profileBalanced.Value;
        public static FFEncoderOptions Fast => _profileFast.Value;

        /// <summary>
        /// Values are cast straight into the codec context's mb_decision field, so they must keep
        /// FFmpeg's numbering.
        /// </summary>
        public enum MacroBlockDecisionAlgorithmEnum
        {
            Simple = 0,
            FewestBits = 1,
            BestRateDistortion = 2,
        }

        /// <summary>
        /// noise_reduction is always set, and mpv_flags=mv0 is added only when UseMV0 is true. The
        /// settings struct is copied into the callback closure, so each returned options object
        /// keeps its own settings.
        /// </summary>
        public static FFEncoderOptions GenerateProfile(Mpeg4Settings mpeg4Settings)
        {
            var optionParameters = new Dictionary<string, string>()
            {
                { "noise_reduction", "20" }
            };
            if(mpeg4Settings.UseMV0 is true)
            {
                optionParameters.Add("mpv_flags", "mv0");
            }
            return new FFEncoderOptions(AVCodecID.AV_CODEC_ID_MPEG4, 
                audioCodecID: AVCodecID.AV_CODEC_ID_MP3)
            {
                MinimumFrameDimension = MinimumFrameDimension,
                VideoCodecParameters = optionParameters,
                VideoMaxTimeBase = 0xffff,
                LoadVideoProfile = a => LoadVideoProfile(mpeg4Settings, a),
            };
        }

        /// <summary>
        /// Every field is nullable, and null means LoadVideoProfile leaves the matching codec
        /// context field as it was.
        /// </summary>
        public struct Mpeg4Settings
        {
            public MacroBlockDecisionAlgorithmEnum? MacroBlockDecisionAlgorithm;
            public bool? Use4MotionVectors;
            public int? MaxBFrames;
            public int? GopSize;
            public int? Qscale;
            public int? MotionEstimationCmpFunction;
            public int? MotionEstimationSubPixelCmpFunction;
            public int? Qmin;
            public int? Qmax;
            public bool? UseMV0;
            public bool? UseAdvancedIntraCoding;
            public int? TrellisQuantizer;
        }

        public static unsafe void LoadVideoProfile(Mpeg4Settings mpeg4Settings, FFEncoderCodecContextVideo codecContextWrapper)
        {
            ArgumentNullException.ThrowIfNull(codecContextWrapper);
            var value = codecContextWrapper.CodecContext;
            if (mpeg4Settings.Qscale is { } qscale)
            {
                //https://superuser.com/a/999101/1994349
                //https://www.ffmpeg.org/documentation.html
                //Qscale
                var qualityMultiplier = 118;
                value->flags |= ffmpeg.AV_CODEC_FLAG_QSCALE;
                // Example: Qscale 6 gives global_quality 6 × 118 = 708.
                value->global_quality = qscale * qualityMultiplier;

            }

            //Only for the quantizer method
            //https://ffmpeg.org/ffmpeg-codecs.html#Options-1
            if (mpeg4Settings.Qmax is { } qmax)
            {
                value->qmax = qmax;
            }

            if (mpeg4Settings.Qmin is { } qmin)
            {
                value->qmin = qmin;
            }
            //https://ffmpeg.org/ffmpeg-codecs.html#Options-1
            if (mpeg4Settings.GopSize is { } gopSize)
                value->gop_size = gopSize;

            //https://ffmpeg.org/ffmpeg-codecs.html#Options-1
            if (mpeg4Settings.MaxBFrames is { } maxBFrames)
                value->max_b_frames = maxBFrames;

            //https://ffmpeg.org/ffmpeg-codecs.html#Options-1
            if (mpeg4Settings.MacroBlockDecisionAlgorithm is { } mbd)
                value->mb_decision = (int)mbd;


            // Only true sets the flag; false and null both leave the flags unchanged rather than
            // clearing the bit.
            if (mpeg4Settings.Use4MotionVectors is true)
                value->flags |= ffmpeg.AV_CODEC_FLAG_4MV;


            if (mpeg4Settings.UseAdvancedIntraCoding is true)
                value->flags |= ffmpeg.AV_CODEC_FLAG_AC_PRED;

            //https://ffmpeg.org/ffmpeg-codecs.html#Options-1
            if (mpeg4Settings.TrellisQuantizer is { } trellis)
                value->trellis = trellis;

            //https://ffmpeg.org/ffmpeg-codecs.html#Options-1
            if (mpeg4Settings.MotionEstimationCmpFunction is { } motionEstimationCmp)
                value->me_cmp = motionEstimationCmp;

            if (mpeg4Settings.MotionEstimationSubPixelCmpFunction is { } motionEstimationSubPixelCmp)
                value->me_sub_cmp = motionEstimationSubPixelCmp;
        }
    }
}
