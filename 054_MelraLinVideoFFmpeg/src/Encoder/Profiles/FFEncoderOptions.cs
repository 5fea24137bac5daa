/*
 * Describes which FFmpeg encoders a profile uses and what input they accept. A constructor looks
 * up the video and audio encoders by ID or by name, and each assignment to a codec pointer also
 * records that codec's short and long names. Accepted video formats come from the caller's pixel
 * format list or the encoder's own list, plus a D3D11 entry when the encoder offers a D3D11VA
 * hardware config. Accepted audio formats come from the encoder's sample formats, sample rates and
 * channel layouts. Profiles then fill VideoCodecParameters and LoadVideoProfile, and
 * GetRequiredTexturePoolSize reads two of those parameters to size an NVENC texture pool.
 */
using MelraLin.Utils.Types;
using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Encoding;
using MelraLin.Video.FFmpeg.Utils;
using MelraLin.MotionCatalyst.DomainModel.Video;
using AudioFormat = MelraLin.MotionCatalyst.DomainModel.Video.AudioFormat;
using ChannelLayoutEnum = MelraLin.MotionCatalyst.DomainModel.Video.ChannelLayoutEnum;

namespace MelraLin.Video.FFmpeg.Encoder.Profiles
{
    public sealed class FFEncoderOptions : IVideoEncoderOptions
    {
        /// <summary>
        /// Callback run with the video codec context wrapper so a profile can write native codec
        /// fields directly; profiles that need nothing pass an empty body.
        /// </summary>
        public Action<FFEncoderCodecContextVideo>? LoadVideoProfile;
        private unsafe AVCodec* _audioAvCodec;
        private unsafe AVCodec* _videoAvCodec;

        /// <summary>
        /// Encoder options as name/value strings. Profiles either add to this instance in an object
        /// initializer or replace it outright; GetRequiredTexturePoolSize reads the "rc-lookahead"
        /// and "bf" entries.
        /// </summary>
        public Dictionary<string, string> VideoCodecParameters = new Dictionary<string , string>();

        public unsafe FFEncoderOptions(AVCodecID videoCodecId, ImagePixelFormatEnum[]? acceptedPixelFormats = null, AVCodecID audioCodecID = AVCodecID.AV_CODEC_ID_NONE)
        {
            if (videoCodecId != AVCodecID.AV_CODEC_ID_NONE)
            {
                // Assigning through the property also fills the name strings; if no encoder
                // matches, the setter's null check throws, so construction fails.
                VideoAvCodec = ffmpeg.avcodec_find_encoder(videoCodecId);
                // Must follow the assignment above, because GetAcceptedVideoFormats queries
                // VideoAvCodec.
                AcceptedVideoFormats = GetAcceptedVideoFormats(acceptedPixelFormats);
            }
            else
            {
                // With no video encoder, VideoAvCodec stays null and VideoAvCodecName is never
                // set, so GetRequiredTexturePoolSize returns 0.
                AcceptedVideoFormats = Array.Empty<ImageFormat>();
            }

            // Without an audio codec, AudioAvCodec and AcceptedAudioFormat keep their default
            // values.
            if (audioCodecID != AVCodecID.AV_CODEC_ID_NONE)
            {
                AudioAvCodec = ffmpeg.avcodec_find_encoder(audioCodecID);
                // Native sample formats are mapped to the domain enum and wrapped read-only;
                // sample rates are passed through unchanged.
                var sampleFormats = FFMpegUtils.GetSupportedSampleFormats(
                    AudioAvCodec).Select(v => FFmpegAudioFormatHelper.GetFormat(v)).ToList().AsReadOnly();
                var sampleRates = FFMpegUtils.GetSupportedSampleRates(AudioAvCodec);
                var channels = FFMpegUtils.GetSupportedChannelLayouts(AudioAvCodec)?.Select(
                    v => v.FromFFMpeg()).ToList() ?? new List<ChannelLayoutEnum>() { ChannelLayoutEnum.Stereo1 }; //extremely likely default is unknown.
                
                AcceptedAudioFormat = new AudioFormat(sampleFormats, sampleRates, channels);
            }

        }

        /// <summary>
        /// Same flow as the ID-based constructor, but encoders are found by FFmpeg name such as
        /// "h264_nvenc", and a null or whitespace name skips that side.
        /// </summary>
        public unsafe FFEncoderOptions(string videoCodecName, ImagePixelFormatEnum[] ? acceptedPixelFormats = null, string? audioCodecName = null)
        {
            if (!String.IsNullOrWhiteSpace(videoCodecName))
            {
                VideoAvCodec = ffmpeg.avcodec_find_encoder_by_name(videoCodecName);
                AcceptedVideoFormats = GetAcceptedVideoFormats(acceptedPixelFormats);
            }
            else
            {
                AcceptedVideoFormats = Array.Empty<ImageFormat>();
            }

            if (!String.IsNullOrWhiteSpace(audioCodecName))
            {
                AudioAvCodec = ffmpeg.avcodec_find_encoder_by_name(audioCodecName);
                var sampleFormats = FFMpegUtils.GetSupportedSampleFormats(
                    AudioAvCodec).Select(v => FFmpegAudioFormatHelper.GetFormat(v)).ToList().AsReadOnly();
                var sampleRates = FFMpegUtils.GetSupportedSampleRates(AudioAvCodec);
                var channels = FFMpegUtils.GetSupportedChannelLayouts(AudioAvCodec)?.Select(
                    v => v.FromFFMpeg()).ToList() ?? new List<ChannelLayoutEnum>() { ChannelLayoutEnum.Stereo1 };  //extremely likely default is unknown.

                AcceptedAudioFormat = new AudioFormat(sampleFormats, sampleRates, channels);
            }
            
        }

        /// <summary>
        /// Collects the encoder's hardware configs first, then builds the pixel format list and
        /// wraps each entry in an ImageFormat.
        /// </summary>
        private unsafe ImageFormat[] GetAcceptedVideoFormats(ImagePixelFormatEnum[]? acceptedPixelFormats)
        {
            var configs = new List<(AVPixelFormat pixelFormat, AVHWDeviceType device)>();
            int hwConfigIndex = 0;
            AVCodecHWConfig* hwConfig;
            // avcodec_get_hw_config returns null past the last index, which ends the scan.
            while ((hwConfig = ffmpeg.avcodec_get_hw_config(VideoAvCodec, hwConfigIndex)) != null)
            {
                configs.Add((hwConfig->pix_fmt, hwConfig->device_type));

                hwConfigIndex++;
            }

            // A caller-supplied list is used as given; otherwise the encoder's formats are mapped,
            // and any without a matching ImagePixelFormatEnum are dropped.
            List<ImagePixelFormatEnum> pixelFormats = ((acceptedPixelFormats ?? FFMpegUtils.GetSupportedPixelFormats(
                                                          VideoAvCodec).Select(v => FFmpegPixelFormatHelper.TryGetImagePixelFormat(v)).
                                                      Where(v => v.HasValue)
                                                     .Select(v => v!.Value).ToArray()) ?? Array.Empty<ImagePixelFormatEnum>()).ToList();

            // Only the exact pair of D3D11 pixel format and D3D11VA device adds the extra entry.
            if (configs.Contains((AVPixelFormat.AV_PIX_FMT_D3D11, AVHWDeviceType.AV_HWDEVICE_TYPE_D3D11VA)))
            {
                pixelFormats.Add(ImagePixelFormatEnum.D3D11_FromCUDA);
            }
            // Every format gets automatic range and BT.709 colour space.
            return pixelFormats.Select(v => new ImageFormat(v, ColorRange.Auto, ColorSpace.Bt709)).ToArray();
        }

        /// <summary>
        /// Takes already-resolved pointers and formats; the property setters still derive the
        /// names, so a null video codec throws here as well.
        /// </summary>
        private unsafe FFEncoderOptions(AVCodec* videoCodec, ImageFormat[] videoFormats, AVCodec* audioCodec,
            AudioFormat audioFormat)
        {

            VideoAvCodec = videoCodec;
            AcceptedVideoFormats = videoFormats;
            AudioAvCodec = audioCodec;
            AcceptedAudioFormat = audioFormat;
        }

        public ImageFormat[] AcceptedVideoFormats { get; }
        public AudioFormat AcceptedAudioFormat { get; }


        public unsafe AVCodec* AudioAvCodec
        {
            get => _audioAvCodec;
            set
            {
                _audioAvCodec = value;
                // Null is allowed here and yields empty names; otherwise the native C strings are
                // copied into managed strings.
                AudioAvCodecName = value == null ? String.Empty : new string((sbyte*)value->name);
                AudioAvCodecLongName = value == null ? String.Empty : new string((sbyte*)value->long_name);
            }
        }

        public unsafe AVCodec* VideoAvCodec
        {
            get => _videoAvCodec;
            set
            {
                // Unlike the audio setter, this one rejects a null encoder.
                ArgumentNullException.ThrowIfNull(value);
                _videoAvCodec = value;
                VideoAvCodecName = value == null ? String.Empty : new string((sbyte*)value->name);
                VideoAvCodecLongName = value == null ? String.Empty : new string((sbyte*)value->long_name);
            }
        }

        public string AudioAvCodecName { get; private set; }
        public string AudioAvCodecLongName { get; private set; }
        public string VideoAvCodecName { get; private set; }
        public string VideoAvCodecLongName { get; private set; }

        /// <summary>
        /// Fixed at 64000 whatever the audio codec.
        /// </summary>
        public int AudioBitRate { get { return 64000; } }

        public int? VideoMaxTimeBase { get; set; }

        public Size MinimumFrameDimension { get; set; }

        public VideoFileContainerFormat? RequiredContainerFormat { get; set; }

        /// <summary>
        /// Calculates texture pool size for NVENC-based encoding.
        /// Returns 0 if not applicable (non-NVENC codec).
        /// </summary>
        public int GetRequiredTexturePoolSize()
        {
            // If not an NVENC codec, no pool needed
            if (VideoAvCodecName == null || !VideoAvCodecName.Contains("nvenc", StringComparison.OrdinalIgnoreCase))
            {
                // Reached when no video encoder name was recorded or the name lacks "nvenc",
                // matched case-insensitively.
                return 0;
            }

            // Parse lookahead from parameters
            int lookahead = 0;
            if (VideoCodecParameters.TryGetValue("rc-lookahead", out string lookaheadStr))
            {
                // A missing or unparsable value leaves lookahead at 0, because TryParse sets its
                // out argument to 0 on failure.
                int.TryParse(lookaheadStr, out lookahead);
            }

            // Parse max_b_frames from parameters
            int bFrames = 0;
            if (VideoCodecParameters.TryGetValue("bf", out string bFramesStr))
            {
                int.TryParse(bFramesStr, out bFrames);
            }
            // Example: the hevc_nvenc profile's rc-lookahead 32 and bf 0 give refDepth 1 and a
            // pool of 32 + 1 + 1 + 4 + 10 = 48; the h264_nvenc profile, with lookahead 0, gives
            // 16.
            int refDepth = bFrames + 1;

            // NVENC hardware requirements:
            // - lookahead + max_b_frames: frames that stay "in-flight" in the encoder
            return lookahead + refDepth + 1 + 4 + 10;
        }

        public override string ToString()
        {
            // With no audio encoder the audio name is empty or null, so the result ends in a
            // space, for example "FFEncoderOptions h264_nvenc ".
            return $"FFEncoderOptions {String.Join(" ", VideoAvCodecName, AudioAvCodecName)}";
        }
    }
}
