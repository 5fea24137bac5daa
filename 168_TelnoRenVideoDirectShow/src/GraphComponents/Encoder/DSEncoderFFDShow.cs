/*
 * Adds an FFDShow MPEG-4 encoder stage in front of the AVI file writer it inherits from. Create
 * builds the encoder filter before the base setup. Render adds the filter to the graph, can load
 * an embedded settings preset chosen by InterlacedMode, connects the video input to the encoder,
 * and then passes the encoder to the base as its video input. The static load and save helpers
 * move the encoder's settings blob through a pinned managed buffer.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using DirectShowLib;
using TelnoRen.Services.Logging;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Extensions;
using TelnoRen.Video.DirectShow.Definitions;
using TelnoRen.Video.DirectShow.Definitions.FFDShow.Interfaces;
using TelnoRen.Video.DirectShow.Misc;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.DirectShow.GraphComponents.Encoder
{
    /// FFDShow - Modern MPEG4 sharing... I think this is unencrypted... I don't think it depends on the video dimensions... Could be very mistaken.
    /// http://ffdshow-tryout.sourceforge.net/
    /// http://sourceforge.net/p/ffdshow-tryout/wiki/Changes/
    public class DSEncoderFFDShow : DSEncoderAviFileWriter
    {
        /// <summary>
        /// Defaults to true, so Render loads a preset unless a caller turns this off.
        /// </summary>
        private bool _loadSettings = true;

        private IBaseFilter _cEncoderFilter;

        /// Note: Not sure if this matters in the current configuration.
        public VideoInterlacedMode InterlacedMode { get; set; }

        public bool LoadSettings
        {
            get { return (_loadSettings); }
            set { _loadSettings = value; }
        }

        public override void Create()
        {
            // The encoder filter must exist before Render or Destroy use it, so it is created
            // before the base setup.
            _cEncoderFilter = ScDsFilters.FFDShowEncoder.CreateDirectshowFilter();
            base.Create();
        }

        public override void Render(IGraphBuilder graphBuilder, ICaptureGraphBuilder2 captureGraphBuilder2,
                                    IBaseFilter videoInputFilter, IBaseFilter audioInputFilter, bool enableVideo,
                                    bool enableAudio, int videoPin = 0, int audioPin = 0)
        {
            // The filter is added under the name FFDShowEnc, and a failure HRESULT throws before
            // any settings load or connection is attempted.
            int hr = graphBuilder.AddFilter(_cEncoderFilter, "FFDShowEnc");
            DsError.ThrowExceptionForHR(hr);

            if (LoadSettings)
            {
                // The preset depends on the interlacing mode. A mode without a case throws, and
                // the encoder filter is then already in the graph but not connected.
                switch (InterlacedMode)
                {
                    case VideoInterlacedMode.No:
                        LoadFilterSettings(_cEncoderFilter,
                                           @"GraphComponents.Encoder.FFDShowEncSettings.ffdsenc_mpeg4.settings");
                        break;
                    case VideoInterlacedMode.YesField1:
                        LoadFilterSettings(_cEncoderFilter,
                                           @"GraphComponents.Encoder.FFDShowEncSettings.ffdsenc_mpeg4_interlaced_topfirst.settings");
                        break;
                    case VideoInterlacedMode.YesField2:
                        LoadFilterSettings(_cEncoderFilter,
                                           @"GraphComponents.Encoder.FFDShowEncSettings.ffdsenc_mpeg4_interlaced.settings");
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            // The upstream video source is joined to the encoder input at the given pin, and a
            // failure throws.
            hr =DSUtilities.TryConnectDirectVideo(captureGraphBuilder2,  videoInputFilter, _cEncoderFilter, videoPin);
            DsError.ThrowExceptionForHR(hr);

            // The encoder replaces the video input, so the base connects the encoder's output
            // onward. Audio is passed through unchanged.
            base.Render(graphBuilder, captureGraphBuilder2, _cEncoderFilter, audioInputFilter, enableVideo, enableAudio);
        }

        public static void LoadFilterSettings(IBaseFilter cVideoCompressor,
                                              string settingsResource =
                                                  @"GraphComponents.Encoder.FFDShowEncSettings.ffdsenc_mpeg4.settings")
        {
            
            try
            {
                // The direct cast throws if the filter lacks IffdshowEnc. The catch below logs it,
                // so a failed preset load never stops Render.
                IffdshowEnc ff = (IffdshowEnc)cVideoCompressor;
                using (Stream stream = EmbeddedResourceUtils.GetResourceStream(Assembly.GetExecutingAssembly(), settingsResource))
                {
                    byte[] settings = stream.ReadToEnd();
                    // The array is pinned so the GC cannot move it while native code reads from
                    // its address. The handle is always freed in the finally.
                    GCHandle dataHandle = GCHandle.Alloc(settings, GCHandleType.Pinned);
                    try
                    {
                        // Loads FFDShow custom settings 
                        ff.loadEncodingSettingsMem(dataHandle.AddrOfPinnedObject(), settings.Length);
                    }
                    finally
                    {
                        // Clean up.
                        dataHandle.Free();
                    }
                }
            }
            catch (Exception e)
            {
                Log.Video.Error("DSEncoderFFDShow.Create failed to configure ffdshow encoder: " + e);
            }
        }

        public static void SaveFilterSettings(IBaseFilter cVideoCompressor, string filePath)
        {
            try
            {
                IffdshowEnc ff = (IffdshowEnc)cVideoCompressor;
                // The save buffer is a fixed 10240 bytes, and that same size is passed to the
                // encoder as its limit.
                byte[] settings = new byte[10240];

                GCHandle dataHandle = GCHandle.Alloc(settings, GCHandleType.Pinned);
                try
                {
                    // Save FFDShow custom settings 
                    int size = ff.saveEncodingSettingsMem(dataHandle.AddrOfPinnedObject(), 10240);

                    // FileMode.Create overwrites any existing file at filePath. Only the first
                    // size bytes reported by the encoder are written.
                    using (
                        BinaryWriter bw = new BinaryWriter(File.Open(filePath, FileMode.Create, FileAccess.ReadWrite)))
                    {
                        bw.Write(settings, 0, size);
                    }
                }
                finally
                {
                    // Clean up.
                    dataHandle.Free();
                }
            }
            catch (Exception e)
            {
                Log.Video.Error("DSEncoderFFDShow.Create failed to configure ffdshow encoder: " + e);
            }
        }

        public override void Derender(IGraphBuilder graphBuilder, ICaptureGraphBuilder2 captureGraphBuilder2,
                                      IBaseFilter videoInputFilter, IBaseFilter audioInputFilter)
        {
            // The flag is cleared before the base tears down its part of the graph.
            Rendered = false;
            // The encoder filter is passed as the video input again, which matches what Render
            // gave the base.
            base.Derender(graphBuilder, captureGraphBuilder2, _cEncoderFilter, audioInputFilter);
        }

        public override void Destroy()
        {
            // The encoder filter is released before the base destroys its own components.
            ComUtils.ReleaseComObject(ref _cEncoderFilter);

            base.Destroy();
        }
    }
}
