/*
 * Configures a Windows Media ASF writer as the encoding and file-writing stage of a DirectShow
 * graph. Render creates the writer for OutputFileName through the capture graph builder. It
 * configures the writer from the Profile XML, after ModifyProfile has written the frame rate,
 * frame sizes and stream selection into it, or from a fixed profile GUID when Profile is empty. It
 * then connects the video and audio sources. While rendered, the frame rate and output file name
 * are locked; Derender removes the writer and unlocks them. InputRect and OutputRect must be set
 * before Render, because they are read when the profile is rewritten.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using DirectShowLib;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;
using TelnoRen.Video.DirectShow.Misc;
using WindowsMediaLib;

namespace TelnoRen.Video.DirectShow.GraphComponents.Encoder
{
    public class DSEncoderWMF : DSEncoder
    {
        // ReSharper disable InconsistentNaming
        public static Guid Cwmv9EncMediaObjectGuid = new Guid("d23b90d0-144f-46bd-841d-59e4eb19dc59");
        // ReSharper restore InconsistentNaming
        private IBaseFilter _cWMFFilter;
        private double _framesPerSecond;
        private string _outputFileName;
        /// <summary>
        /// Set only at the end of a Render that got past configuration and video connection, and
        /// cleared by Derender. While it is set, FramesPerSecond and OutputFileName reject changes.
        /// </summary>
        private bool _rendered;

        #region DSEncoder Members

        public override double FramesPerSecond
        {
            get
            {
                return _framesPerSecond;
            }
            set
            {
                if (_rendered)
                {
                    throw new Exception("Can not change FramesPerSecond when encoder has been rendered");
                }
                _framesPerSecond = value;
            }
        }

        private TimeSpan TimePerFrame
        {
            get
            {
                // A zero rate yields a zero frame time instead of dividing by zero. Otherwise, for
                // example, 25 fps gives 0.04 s, which is 400000 ticks of 100 ns.
                if (FramesPerSecond == 0)
                {
                    return TimeSpan.Zero;
                }
                else
                {
                    return TimeSpan.FromSeconds(1/FramesPerSecond);
                }
            }
        }

        public override string OutputFileName
        {
            get
            {
                return _outputFileName;
            }
            set
            {
                // Assigning the same name again after rendering is allowed; only a different name
                // throws.
                if (_rendered && value != _outputFileName)
                {
                    throw new Exception("Can not change OutputFileName when encoder has been rendered");
                }
                _outputFileName = value;
            }
        }

        public string Profile { get; set; }

        public override void Create()
        {
        }

        /// <summary>
        /// Edits the Profile XML and stores the result back in Profile, so a later call starts from
        /// the already edited text, including any streams it removed.
        /// </summary>
        private void ModifyProfile(bool enableVideo, bool enableAudio)
        {
            var profileDoc = new XmlDocument();
            profileDoc.LoadXml(Profile);
            XmlNode profileNode = profileDoc.SelectSingleNode("profile");
            XmlNodeList streamConfigNodes = profileNode.SelectNodes("streamconfig");
            XmlNode audioConfig;
            XmlNode videoConfig;
            // With exactly two streamconfig entries, the first is taken as audio and the second as
            // video; with any other count, the first is taken as video and there is no audio.
            if (streamConfigNodes.Count == 2)
            {
                audioConfig = streamConfigNodes[0];
                videoConfig = streamConfigNodes[1];
            }
            else
            {
                audioConfig = null;
                videoConfig = streamConfigNodes[0];
            }
            XmlNode mediaNode = videoConfig.SelectSingleNode("wmmediatype");

            XmlNode formatNode = mediaNode.SelectSingleNode("videoinfoheader");

            // ReSharper disable PossibleNullReferenceException
            var formatElement = (XmlElement) formatNode;
            // The frame time is written as TimeSpan ticks, which are 100 ns units.
            formatElement.SetAttribute("avgtimeperframe", TimePerFrame.Ticks.ToString());

            var sourceNode = (XmlElement) formatNode.SelectSingleNode("rcsource");

            int inputWidth = InputRect.Width;
            int inputHeight = InputRect.Height;
            // The source rectangle spans the full input size from the origin.
            sourceNode.SetAttribute("bottom", inputHeight.ToString());
            sourceNode.SetAttribute("top", 0.ToString());
            sourceNode.SetAttribute("left", 0.ToString());
            sourceNode.SetAttribute("right", inputWidth.ToString());

            var targetElement = (XmlElement) formatNode.SelectSingleNode("rctarget");
            int outputWidth = OutputRect.Width;
            int outputHeight = OutputRect.Height;
            // Odd output dimensions are rounded up to even, so 1365x767 becomes 1366x768; the
            // source rectangle keeps the unrounded input size.
            outputWidth += outputWidth%2;
            outputHeight += outputHeight%2;
            targetElement.SetAttribute("bottom", outputHeight.ToString());
            targetElement.SetAttribute("top", 0.ToString());
            targetElement.SetAttribute("left", 0.ToString());
            targetElement.SetAttribute("right", outputWidth.ToString());

            var bitmapInfoElement = (XmlElement) formatNode.SelectSingleNode("bitmapinfoheader");
            // The bitmap header gets the same rounded size as the target rectangle.
            bitmapInfoElement.SetAttribute("biwidth", outputWidth.ToString());
            bitmapInfoElement.SetAttribute("biheight", outputHeight.ToString());

            // Disabled streams are removed from the profile only after the video format has been
            // edited; audio can be removed only when the profile has an audio entry.
            if (!enableAudio && audioConfig!=null)
            {
                profileNode.RemoveChild(audioConfig);
            }
            if (!enableVideo)
            {
                profileNode.RemoveChild(videoConfig);
            }

            using (var writer = new StringWriter())
            {
                profileDoc.Save(writer);
                // The saved text is split on newline characters, and its first line is dropped
                // before the rest is joined back into Profile.
                var lines = writer.ToString().Split(Environment.NewLine.ToCharArray());
                string profileStr = string.Join(Environment.NewLine, lines, 1, lines.Length - 1);
                Profile = profileStr;
            }
            // ReSharper restore PossibleNullReferenceException
        }

        public override void Render(IGraphBuilder graphBuilder, ICaptureGraphBuilder2 captureGraphBuilder2, IBaseFilter videoInputFilter, IBaseFilter audioInputFilter, bool enableVideo, bool enableAudio, int videoPin = 0, int audioPin = 0)
        {
            IFileSinkFilter cFileSinkFilter = null;
            try
            {
                // Creates the ASF writer, kept in _cWMFFilter for later connection and removal,
                // and a file sink interface that is only released in the finally block below.
                int hr = captureGraphBuilder2.SetOutputFileName(MediaSubType.Asf, OutputFileName, out _cWMFFilter, out cFileSinkFilter);
                DsError.ThrowExceptionForHR(hr);

                IWMProfileManager profileMgr = null;
                try
                {
                    WMUtils.WMCreateProfileManager(out profileMgr);
                    var profileMgr2 = (IWMProfileManager2)profileMgr;
                    profileMgr2.SetSystemProfileVersion(WMVersion.V9_0);
                    var configAsfWriter = (IConfigAsfWriter)_cWMFFilter;
                    // An empty Profile falls back to a fixed profile chosen by GUID. ModifyProfile
                    // is skipped in that case, so the frame rate, sizes and stream selection are
                    // not applied.
                    if (String.IsNullOrEmpty(Profile))
                    {
                        Log.Video.WarnFormat("DSEncoderWMF: no profile configured, defaulting to \"Windows Media Video 8 for Dial-up Modem (No audio, 56 Kbps)\"");
                        var profileGuid = new Guid(0x6E2A6955, 0x81DF, 0x4943, 0xBA, 0x50, 0x68, 0xA9, 0x86, 0xA7, 0x8, 0xF6);
                        configAsfWriter.ConfigureFilterUsingProfileGuid(profileGuid);
                    }
                    else
                    {
                        IWMProfile profile = null;
                        try
                        {
                            // The profile is edited before loading, so the writer is configured
                            // from the edited XML; the loaded profile is released once the writer
                            // has it.
                            ModifyProfile(enableVideo, enableAudio);
                            profileMgr2.LoadProfileByData(Profile, out profile);
                            configAsfWriter.ConfigureFilterUsingProfile(profile);
                        }
                        finally
                        {
                            ComUtils.ReleaseComObject(profile);
                        }
                    }
                }
                finally
                {
                    ComUtils.ReleaseComObject(profileMgr);
                }
            }
            catch (Exception exception)
            {

                // Configuration errors are logged and rethrown, and the encoder stays unrendered.
                Log.Video.DebugFormat("DSEncoderWMF failed to configure WMF: {0}", exception);
                throw;
            }
            finally
            {
                ComUtils.ReleaseComObject(ref cFileSinkFilter);
            }
            if (enableVideo && videoInputFilter != null)
            {
                // Video is connected straight to the writer using the given pin indexes; a failed
                // HRESULT throws, and the encoder stays unrendered.
                int hr = DSUtilities.TryConnectDirect(captureGraphBuilder2, videoInputFilter, _cWMFFilter, videoPin,
                                                        audioPin, null);
                DsError.ThrowExceptionForHR(hr);
            }
            if (enableAudio && audioInputFilter != null)
            {
                // Audio errors are swallowed, so the encoder is still marked rendered even if the
                // audio stream was not connected.
                try
                {
                    int hr = captureGraphBuilder2.RenderStream(null, MediaType.Audio, audioInputFilter, null, _cWMFFilter);
                    DsError.ThrowExceptionForHR(hr);
                }
                catch
                {
                }
            }
            _rendered = true;
        }

        public override void Derender(IGraphBuilder graphBuilder, ICaptureGraphBuilder2 captureGraphBuilder2, IBaseFilter videoInputFilter, IBaseFilter audioInputFilter)
        {
            // Only the writer is removed from the graph; the input filters passed in are left in
            // place.
            graphBuilder.RemoveFilter(_cWMFFilter);
            ComUtils.ReleaseComObject(ref _cWMFFilter);
            _rendered = false;
        }

        public override void Destroy()
        {
        }

        #endregion
    }
}
