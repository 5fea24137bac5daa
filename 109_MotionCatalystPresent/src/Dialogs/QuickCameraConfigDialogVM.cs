/*
 * View model for the quick camera settings dialog: it wraps a camera configuration and exposes it
 * through Config and VideoSource, while the preview, device, frame rate and zoom members return
 * null. Its title is the one passed in, or else the localized camera settings string, refreshed
 * when the culture changes.
 */
using System;
using System.Windows;
using System.Windows.Input;
using MelraLin.Collect.Core.Video;
using MelraLin.WpfFramework.Localization;
using MelraLin.WpfFramework.VM;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using IVideoDeviceConfigDialogVM = TelnoRen.ViewModel.Interfaces.Settings.Camera.IVideoDeviceConfigDialogVM;
using IVideoDeviceConfigVM = TelnoRen.ViewModel.Interfaces.Settings.Camera.IVideoDeviceConfigVM;
using IVideoDeviceVM = TelnoRen.ViewModel.Interfaces.Settings.Camera.IVideoDeviceVM;

namespace MotionCatalyst.Present.Dialogs;

public sealed class QuickCameraConfigDialogVM : ViewModelDialogReactiveBase, IVideoDeviceConfigDialogVM
{
    private readonly string? _explicitTitle;
    private string _title = string.Empty;

    /// <summary>
    /// Throws ArgumentNullException on a null config; a null title makes the localized lookup
    /// supply the title.
    /// </summary>
    public QuickCameraConfigDialogVM(IVideoDeviceConfigVM config, string? title = null) : base()
    {
        _config = config ?? throw new ArgumentNullException(nameof(config));
        _explicitTitle = title;
        
        UpdateLocalizedStrings();
        LocalizationService.Instance.CultureChanged += (_, _) => UpdateLocalizedStrings();
    }

    private void UpdateLocalizedStrings()
    {
        // Only null falls back to the resource lookup, so an explicit title, even an empty one,
        // stays fixed across culture changes.
        Title = _explicitTitle ?? LocalizationService.Instance.GetString("Dialog.Title.CameraSettings");
    }

    public string Title
    {
        get => _title;
        // The private setter raises the change notification only when the new value differs.
        private set => this.RaiseAndSetIfChanged(ref _title, value);
    }

    private readonly IVideoDeviceConfigVM _config;
    public IVideoDeviceConfigVM Config => _config;

    public FrameworkElement? VideoPreview => null;
    public ICommand? StartPreviewCommand => null;
    public ICommand? StopPreviewCommand => null;
    public IVideoDeviceVM VideoDevice => null;
    public VideoSource VideoSource => Config?.VideoSource;
    public IFrameRateVM FrameRate => null;
    public IZoomVM Zoom => null;

    public void Dispose()
    {
    }
}
