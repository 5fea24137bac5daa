using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Windows.Input;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Settings.Camera;

/// <summary>
/// ViewModel for pixel format selection in camera settings.
/// Manages the ability to switch between the pixel formats offered by the device.
/// </summary>
public sealed class CameraSettingsEntryPixelFormatVM : ReactiveObject, ICameraSettingsEntryPixelFormatVM, IDisposable
{
    private readonly IVideoDevice _videoDevice;
    private readonly CompositeDisposable _subscriptions = [];
    private bool _isSupported;
    private bool _isAvailable;
    private IReadOnlyList<ImagePixelFormatEnum> _availableFormats = [];
    private ImagePixelFormatEnum? _selectedFormat;

    /// <summary>
    /// Initializes a new instance of the <see cref="CameraSettingsEntryPixelFormatVM"/> class.
    /// </summary>
    /// <param name="videoDevice">The video device to control pixel format for.</param>
    public CameraSettingsEntryPixelFormatVM(IVideoDevice videoDevice)
    {
        ArgumentNullException.ThrowIfNull(videoDevice);
        _videoDevice = videoDevice;

        // The command only picks a Bayer8 entry from AvailableFormats, so it does nothing until
        // UpdateState has filled the list.
        ResetToDefaultsCommand = ReactiveCommand.Create(ResetToDefaults);

        // Initialize based on whether the device supports it
        IsSupported = videoDevice.PixelFormatSelector != null;

        // Subscribe to IsOpen changes to refresh available formats when device initializes
        _subscriptions.Add(
            _videoDevice
                .WhenAnyValue(x => x.IsOpen, x => x.IsBuffering)
                .Subscribe(_ => UpdateState()));

        // Runs once more after subscribing so the state is right even if the device is already
        // open and not buffering.
        UpdateState();
    }

    /// <inheritdoc/>
    public bool IsSupported
    {
        get => _isSupported;
        private set => this.RaiseAndSetIfChanged(ref _isSupported, value);
    }

    /// <inheritdoc/>
    public bool IsAvailable
    {
        get => _isAvailable;
        private set => this.RaiseAndSetIfChanged(ref _isAvailable, value);
    }

    /// <inheritdoc/>
    public IReadOnlyList<ImagePixelFormatEnum> AvailableFormats
    {
        get => _availableFormats;
        private set => this.RaiseAndSetIfChanged(ref _availableFormats, value);
    }

    /// <inheritdoc/>
    public ImagePixelFormatEnum? SelectedFormat
    {
        get => _selectedFormat;
        set
        {
            if (_selectedFormat == value) return;
            var previous = _selectedFormat;
            // The field is updated before the device call, so listeners see the new value first
            // and then the old one again if the device rejects it.
            this.RaiseAndSetIfChanged(ref _selectedFormat, value);

            if (value.HasValue && _videoDevice.PixelFormatSelector != null)
            {
                try
                {
                    // Setting null only clears the view model; the device keeps its last format.
                    _videoDevice.PixelFormatSelector.DesiredPixelFormat = value.Value;
                }
                catch (Exception ex)
                {
                    Log.Video.Error(ex, $"Failed to set pixel format to {value.Value}");
                    // Revert on failure to reflect actual state
                    _selectedFormat = previous;
                    this.RaisePropertyChanged(nameof(SelectedFormat));
                }
            }
        }
    }

    /// <inheritdoc/>
    public ICommand ResetToDefaultsCommand { get; }

    /// <summary>
    /// Resets to the default pixel format (the first Bayer8 format, if available).
    /// </summary>
    private void ResetToDefaults()
    {
        // Prefer Bayer8 (no conversion overhead) if available
        var defaultFormat = AvailableFormats.FirstOrDefault(f => ImagePixelFormatExtensions.Bayer8Formats.Contains(f));
        // A format list with no Bayer8 entry yields the enum default, which is read as "none
        // found", so the selection is left unchanged.
        if (defaultFormat != default)
        {
            SelectedFormat = defaultFormat;
        }
    }

    /// <summary>
    /// Updates state based on the video device's current pixel format selector.
    /// </summary>
    private void UpdateState()
    {
        var selector = _videoDevice.PixelFormatSelector;
        IsSupported = selector != null;

        // Only query available formats when device is fully initialized (open and not buffering).
        var canEdit = _videoDevice.IsOpen && !_videoDevice.IsBuffering && selector != null;
        Log.Video.Debug($"PixelFormatVM.UpdateState: IsOpen={_videoDevice.IsOpen}, IsBuffering={_videoDevice.IsBuffering}, selector={selector?.GetType().Name ?? "null"}, canEdit={canEdit}");
        
        if (canEdit)
        {
            try
            {
                var formats = selector!.GetAvailablePixelFormats();
                Log.Video.Debug($"PixelFormatVM: Received {formats.Count} formats from selector: [{string.Join(", ", formats)}]");
                // AvailableFormats is replaced before the selection is synced, so a bound list
                // already holds the current format when the selection changes.
                AvailableFormats = formats;
                
                // Sync selected format with current device state
                var current = selector.DesiredPixelFormat;
                if (current.HasValue && formats.Contains(current.Value))
                {
                    // Writes the field directly so syncing from the device does not send the same
                    // format back through the setter.
                    _selectedFormat = current.Value;
                    this.RaisePropertyChanged(nameof(SelectedFormat));
                }
            }
            catch (Exception ex)
            {
                // Log but don't fail - device may not support querying available formats
                Log.Video.Warn(ex, "Failed to get available pixel formats");
            }
        }
        else if (!_videoDevice.IsOpen)
        {
            // Clear formats when device closes
            AvailableFormats = [];
        }
        
        // Mark as editable only when device is ready AND has at least one format
        IsAvailable = canEdit && AvailableFormats.Count > 0;
    }

    public void Dispose() => _subscriptions.Dispose();
}
