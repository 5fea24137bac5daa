/*
 * Wraps the camera configuration of one video source. The constructor builds the single settings
 * view model that matches the source type, and CameraSettingsVM exposes it. Recorded, DirectShow
 * and screen-capture sources share the DirectShow view model, while Prosilica, Point Grey, uEye
 * and Ximea sources each get their own, and an Invalid source gets none. SetAutoUpdate opens the
 * source and passes HandleUpdate to the chosen view model as its callback. HandleUpdate decides
 * whether the exposure is longer than the shortest frame time that the maximum frame rate allows.
 * In each switch, a type outside the listed cases throws ArgumentOutOfRangeException.
 */
using TelnoRen.Model.ProgramSettings.Video;
using TelnoRen.Video.Interfaces;
using TelnoRen.ViewModel.Interfaces;
using System;

namespace TelnoRen.ViewModel.Menu.CameraSettingsViewModels
{
    public class CameraConfigVM : ViewModelBase, ICameraConfigVM
    {
        private readonly VideoCaptureSettings _videoCaptureSettings;
        private readonly IVideoConfigurationService _videoConfigService;
        private readonly VideoSource _videoSource;
        private bool _showFpsLimitedByExposureWarning;

        public CameraConfigVM(VideoCaptureSettings videoCaptureSettings, IVideoConfigurationService videoConfigService, VideoSource vs)
        {
            _videoCaptureSettings = videoCaptureSettings;
            _videoConfigService = videoConfigService;
            _videoSource = vs;

            // Only one of the five settings view model properties is set here and the others stay
            // null, so every later switch reads the property that matches the same source type.
            switch (_videoSource.Type)
            {
                case VideoSourceType.Recorded:
                case VideoSourceType.DirectShow:
                case VideoSourceType.ScreenCapture:
                    // The cast goes through object so the reference can be converted to
                    // VideoSourceDirectShow; if the source is of another type, the cast throws
                    // InvalidCastException during construction.
                    DirectShowVM = new CameraConfigSettingsDirectshowVM(_videoConfigService, (VideoSourceDirectShow)(object)_videoSource);
                    break;
                case VideoSourceType.ProsilicaGigE:
                    ProsilicaVM = new CameraConfigSettingsProsilicaVM(_videoConfigService, _videoSource);
                    break;
                case VideoSourceType.PointGrey:
                    PointGreyVM = new CameraConfigSettingsPointgreyVM(_videoConfigService, _videoSource);
                    break;
                case VideoSourceType.USBUeye:
                    UEyeVM = new CameraConfigSettingsUEyeVM(_videoConfigService, _videoSource);
                    break;
                case VideoSourceType.Ximea:
                    XimeaVM = new CameraConfigSettingsXimeaVM(_videoConfigService, _videoSource);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
                // Invalid is matched even though it comes after default, so an Invalid source
                // builds no settings view model and does not throw.
                case VideoSourceType.Invalid:
                    break;
            }
        }

        public object CameraSettingsVM
        {
            get
            {
                switch (_videoSource.Type)
                {
                    case VideoSourceType.Recorded:
                    case VideoSourceType.DirectShow:
                    case VideoSourceType.ScreenCapture:
                        return DirectShowVM;
                    case VideoSourceType.ProsilicaGigE:
                        return ProsilicaVM;
                    case VideoSourceType.PointGrey:
                        return PointGreyVM;
                    case VideoSourceType.USBUeye:
                        return UEyeVM;
                    case VideoSourceType.Ximea:
                        return XimeaVM;
                    default:
                        throw new ArgumentOutOfRangeException();
                    case VideoSourceType.Invalid:
                        // An Invalid source returns null, matching the constructor, which creates
                        // nothing for it.
                        return null;
                }
            }
        }

        public bool IsDirectShowType
        {
            get { return _videoSource.Type == VideoSourceType.Recorded || _videoSource.Type == VideoSourceType.DirectShow; }
        }

        public ICameraSettingsEntryDirectShowConfigVM DirectShowVM { get; private set; }

        public bool IsProsilicaGigEType
        {
            get { return (_videoSource.Type == VideoSourceType.ProsilicaGigE); }
        }

        public ICameraSettingsEntryProsilicaConfigVM ProsilicaVM { get; private set; }

        public bool IsUEyeType
        {
            get { return (_videoSource.Type == VideoSourceType.USBUeye); }
        }

        public ICameraSettingsEntryUEyeConfigVM UEyeVM { get; private set; }

        public bool IsPointGreyType
        {
            get { return (_videoSource.Type == VideoSourceType.PointGrey); }
        }

        public ICameraSettingsEntryXimeaConfigVM XimeaVM { get; private set; }

        public bool IsXimeaType
        {
            get { return (_videoSource.Type == VideoSourceType.Ximea); }
        }

        public ICameraSettingsEntryPointGreyConfigVM PointGreyVM { get; private set; }

        public bool ShowFpsLimitedByExposureWarning
        {
            get { return _showFpsLimitedByExposureWarning; }
            // Only HandleUpdate assigns the warning flag.
            private set { SetValue(ref _showFpsLimitedByExposureWarning, value); }
        }

        public void SetAutoUpdate(bool enable)
        {
            // The source is opened on every call, before any type check, so Ximea and Invalid
            // sources are opened and then do nothing more, and an unknown type is opened before
            // the exception is thrown.
            _videoConfigService.Open(_videoSource);
            switch (_videoSource.Type)
            {
                case VideoSourceType.Recorded:
                case VideoSourceType.DirectShow:
                case VideoSourceType.ScreenCapture:
                    // HandleUpdate is handed over as the callback so the chosen view model can
                    // rerun the exposure-warning check.
                    DirectShowVM.SetAutoUpdate(enable, HandleUpdate);
                    break;
                case VideoSourceType.ProsilicaGigE:
                    ProsilicaVM.SetAutoUpdate(enable, HandleUpdate);
                    break;
                case VideoSourceType.PointGrey:
                    PointGreyVM.SetAutoUpdate(enable, HandleUpdate);
                    break;
                case VideoSourceType.USBUeye:
                    UEyeVM.SetAutoUpdate(enable, HandleUpdate);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
                // The Ximea panel has no settings, so there is nothing to update.
                case VideoSourceType.Ximea:
                case VideoSourceType.Invalid:
                    break;
            }
        }

        private void HandleUpdate()
        {
            switch (_videoSource.Type)
            {
                case VideoSourceType.Recorded:
                case VideoSourceType.DirectShow:
                case VideoSourceType.ScreenCapture:
                case VideoSourceType.Invalid:
                    // Sources with no exposure check, including Invalid, always clear the warning.
                    ShowFpsLimitedByExposureWarning = false;
                    break;
                case VideoSourceType.ProsilicaGigE:
                    // Turns the maximum frame rate into the shortest frame period in microseconds;
                    // for example, a Max of 100 fps gives 1000000 / 100 = 10000. A null Max leaves
                    // the limit null.
                    float? minimumFrameTimeMicroseconds = ProsilicaVM.FrameRate.Max == null ? null : (float?)(1000000f / ((float)ProsilicaVM.FrameRate.Max));
                    // When the limit is null, the lifted comparison is false and the warning is
                    // cleared; an exposure of 12000 against a limit of 10000 sets it.
                    if ((float)ProsilicaVM.ExposureValue.Value > minimumFrameTimeMicroseconds && minimumFrameTimeMicroseconds != null)
                    {
                        ShowFpsLimitedByExposureWarning = true;
                    }
                    else
                    {
                        ShowFpsLimitedByExposureWarning = false;
                    }
                    break;
                case VideoSourceType.USBUeye:
                    // currently this all works based off of 1000 microseconds in one millisecond so if we choose to implement UEye with different time scales then this will need to change
                    double? uEyeMinimumFrameTimeMilliseconds = UEyeVM.FrameRateValue.Max == null ? null : (double?)(1000.0 / ((double)UEyeVM.FrameRateValue.Max));
                    // The uEye limit is 1000 / Max in milliseconds, so a Max of 50 fps gives 20
                    // and an exposure above 20 sets the warning; a null Max clears it.
                    if (UEyeVM.ExposureValue.Value > uEyeMinimumFrameTimeMilliseconds && uEyeMinimumFrameTimeMilliseconds != null)
                    {
                        ShowFpsLimitedByExposureWarning = true;
                    }
                    else
                    {
                        ShowFpsLimitedByExposureWarning = false;
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
                // The warning keeps its previous value for these types.
                case VideoSourceType.Ximea:
                case VideoSourceType.PointGrey: // Note: For the time being there are no exposure concerns with Point Grey
                    break;
            }
        }
    }
}
