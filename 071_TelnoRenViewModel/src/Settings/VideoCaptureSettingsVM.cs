/*
 * Exposes the video capture options of the program's general settings as bindable flags, along
 * with the encoder and buffered playback view models passed in. The flags have no backing fields:
 * each getter reads the settings object captured at construction, and each setter writes through
 * it and then raises PropertyChanged. The rendering and encoding switches also tell the user that
 * a restart is needed.
 */
using ReactiveUI;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings;

namespace TelnoRen.ViewModel.Settings
{
    public class VideoCaptureSettingsVM : ReactiveObject, IVideoCaptureSettingsVM
    {
        #region Construction

        public VideoCaptureSettingsVM(
            ISettingsModel settingsModel,
            IVideoEncoderSettingsVM videoEncoderSettingsVM,
            IBufferedPlaybackSettingsVM bufferedPlaybackSettingsVM,
            IMessageDialogService messageDialogService)
        {
            _messageDialogService = messageDialogService;
            // Only the General section is kept. A null settingsModel throws NullReferenceException
            // here, while the other arguments are stored unchecked.
            _generalSettings = settingsModel.General;
            VideoEncoderSettings = videoEncoderSettingsVM;
            BufferedPlaybackSettings = bufferedPlaybackSettingsVM;
        }

        #endregion

        #region ProgramSettings

        private readonly IMessageDialogService _messageDialogService;
        private readonly GeneralSettings _generalSettings;

        #endregion

        #region Properties

        public IVideoEncoderSettingsVM VideoEncoderSettings { get; }
        public IBufferedPlaybackSettingsVM BufferedPlaybackSettings { get; }

        public bool UseDxRendering
        {
            get
            {
                return _generalSettings.UseDxRendering;
            }
            // Every assignment saves, raises PropertyChanged and shows the restart dialog, even
            // when the value is unchanged. The title is the product name with a fixed English
            // prefix, and the body is a localized text formatted with the product name.
            set
            {
                _generalSettings.UpdateAndSaveIfNeeded(v => v.UseDxRendering, value);
                this.RaisePropertyChanged(nameof(UseDxRendering));
                _messageDialogService.ShowInfoDialog("Restart " + ProductInformation.ProductName,
                    Loc.Service.GetFormattedString("Settings.VideoCapture.RestartForEncoder", ProductInformation.ProductName));
            }
        }

        public bool UseDxEncoding
        {
            get
            {
                return _generalSettings.UseDxEncoding;
            }
            // Follows the same steps as UseDxRendering, but uses the general restart message key
            // instead of the encoder one.
            set
            {
                _generalSettings.UpdateAndSaveIfNeeded(v => v.UseDxEncoding, value);
                this.RaisePropertyChanged(nameof(UseDxEncoding));
                _messageDialogService.ShowInfoDialog("Restart " + ProductInformation.ProductName, 
                    Loc.Service.GetFormattedString("Settings.VideoCapture.RestartForChanges", ProductInformation.ProductName));
            }
        }

        public bool UseRetroactiveCcmCorrection
        {
            get
            {
                return _generalSettings.UseRetroactiveCcmCorrection;
            }
            // This flag and UseCaptureQuickBuffering only save and notify; no restart prompt
            // follows.
            set
            {
                _generalSettings.UpdateAndSaveIfNeeded(v => v.UseRetroactiveCcmCorrection, value);
                this.RaisePropertyChanged(nameof(UseRetroactiveCcmCorrection));
            }
        }

        public bool UseCaptureQuickBuffering
        {
            get
            {
                return _generalSettings.UseCaptureQuickBuffering;
            }
            set
            {
                _generalSettings.UpdateAndSaveIfNeeded(v => v.UseCaptureQuickBuffering, value);
                this.RaisePropertyChanged(nameof(UseCaptureQuickBuffering));
            }
        }
        #endregion
    }
}
