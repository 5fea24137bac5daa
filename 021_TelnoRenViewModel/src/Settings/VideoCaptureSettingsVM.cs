/*
 * Exposes video capture options held in the general settings, alongside the encoder and motion
 * capture settings view models passed in. Each flag is read straight from the settings object on
 * every get. Each flag is written through UpdateAndSaveIfNeeded and then raises change
 * notification for the bound view.
 */
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Installation.Info;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Interfaces.Settings;
using MelraLin.WPF.Dialogs;

namespace TelnoRen.ViewModel.Settings;

public class VideoCaptureSettingsVM : ReactiveObject, IVideoCaptureSettingsVM
{
    #region Private Members

    /// <summary>
    /// Shared settings object; reads and writes go directly to it rather than to local fields.
    /// </summary>
    private readonly GeneralSettings _generalSettings;

    #endregion

    public VideoCaptureSettingsVM(ISettingsModel settingsModel, IVideoEncoderSettingsVM videoEncoderSettingsVM, IMotionCaptureSettingsViewVM motionCaptureSettingsViewVM)
    {
        _generalSettings = settingsModel.General;
        VideoEncoderSettings = videoEncoderSettingsVM;
        MotionCaptureSettings = motionCaptureSettingsViewVM;
    }

    #region Properties

    public IVideoEncoderSettingsVM VideoEncoderSettings { get; }
    public IMotionCaptureSettingsViewVM MotionCaptureSettings { get; }

    /// <summary>
    /// After saving, the DX rendering and DX encoding setters show a restart prompt, because these
    /// settings apply only after a restart. The prompt appears on every set, even when the value is
    /// unchanged.
    /// </summary>
    public bool UseDxRendering
    {
        get => _generalSettings.UseDxRendering;
        set
        {
            _generalSettings.UpdateAndSaveIfNeeded(v => v.UseDxRendering, value);
            this.RaisePropertyChanged();
            MessageDialog.Current.ShowInfoDialog($"Restart {ProductInformation.ProductName}", $"Please restart {ProductInformation.ProductName} in order for this setting change to take effect");
        }
    }

    public bool UseDxEncoding
    {
        get => _generalSettings.UseDxEncoding;
        set
        {
            _generalSettings.UpdateAndSaveIfNeeded(v => v.UseDxEncoding, value);
            this.RaisePropertyChanged();
            MessageDialog.Current.ShowInfoDialog($"Restart {ProductInformation.ProductName}", $"Please restart {ProductInformation.ProductName} in order for this setting change to take effect");
        }
    }

    /// <summary>
    /// Unlike the two DX flags, this setter saves and notifies without showing a restart prompt.
    /// </summary>
    public bool UseCaptureQuickBuffering
    {
        get => _generalSettings.UseCaptureQuickBuffering;
        set
        {
            _generalSettings.UpdateAndSaveIfNeeded(v => v.UseCaptureQuickBuffering, value);
            this.RaisePropertyChanged();
        }
    }

    #endregion
}
