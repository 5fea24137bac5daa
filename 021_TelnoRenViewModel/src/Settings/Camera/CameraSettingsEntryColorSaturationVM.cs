namespace TelnoRen.ViewModel.Settings.Camera;

using System;
using MelraLin.Video.Core;
using MelraLin.Collect.Core.Video;
using ReactiveUI;
using Splat;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

/// <summary>
/// Camera settings VM for the color saturation post-processing filter
/// </summary>
public sealed class CameraSettingsEntryColorSaturationVM : 
    ReactiveObject,
    ICameraSettingsEntryColorSaturationVM,
    IHandleValueChangedHandler<float, string>
{
    readonly MelraLin.Collect.Core.Video.VideoSource _videoSource;
    private System.Windows.Input.ICommand? _resetToDefaultsCommand;
    private bool _enable;

    /// <summary>
    /// Initializes a new instance of the CameraSettingsEntryColorSaturationVM class.
    /// </summary>
    /// <param name="videoSource">source of the video</param>
    public CameraSettingsEntryColorSaturationVM(MelraLin.Collect.Core.Video.VideoSource videoSource)
    {
        ArgumentNullException.ThrowIfNull(videoSource, nameof(videoSource));

        _videoSource = videoSource;

        // The local flag mirrors the stored Enabled state so the checkbox starts in step with the
        // source.
        _enable = videoSource.SettingsCommon.ColorSaturationFilterSettings.Enabled;

        // The slider works in percent while the filter stores a factor, so a stored 1.0 shows as
        // 100% and the 0 to 200 range covers factors 0.0 to 2.0.
        this.Saturation = new SettingsEntryFloatVM<string>(this, nameof(Saturation))
                              {
                                  Min = 0,
                                  Max = 200,
                                  Value = videoSource.SettingsCommon.ColorSaturationFilterSettings.Saturation*100,
                                  FormatString = "0'%'",
                                  Increment = 1
                              };
    }

    /// <summary>
    /// Saturation control
    /// </summary>
    public SettingsEntryFloatVM<string> Saturation { get; }

    #region ICameraSettingsEntryColorSaturationVM

    /// <summary>
    /// Determines if saturation filter is active
    /// </summary>
    public bool Enable
    {
        get => _enable;
        set
        {
            // The source is written and re-transformed even when the value is unchanged, so
            // setting the same value still triggers an update.
            this.RaiseAndSetIfChanged(ref _enable, value, nameof(Enable));
            _videoSource.SettingsCommon.ColorSaturationFilterSettings.Enabled = value;
            _videoSource.UpdateProcessingTransforms();
        }
    }

    /// <summary>
    /// Command to reset saturation filter settings to defaults.
    /// </summary>
    public System.Windows.Input.ICommand ResetToDefaultsCommand =>
        _resetToDefaultsCommand ??= ReactiveCommand.Create(ResetToDefaults);

    #endregion

    #region IHandleValueChangedHandler<float,string>

    /// <summary>
    /// handler for value-changed events from a saturation
    /// </summary>
    /// <param name="value">the new saturation value</param>
    /// <param name="tag">"Saturation"</param>
    /// <param name="updating">set if entry is updating</param>
    public void ValueChanged(float value, string tag, bool updating)
    {
        // Intermediate values reported while the entry is updating are skipped, so the transforms
        // are rebuilt only once a value settles.
        if (tag == nameof(Saturation) && !updating)
        {
            // Converts back from percent, so a slider value of 150 stores a factor of 1.5.
            _videoSource.SettingsCommon.ColorSaturationFilterSettings.Saturation = value / 100f;
            _videoSource.UpdateProcessingTransforms();
        }
    }

    #endregion

    private void ResetToDefaults()
    {
        // The settings object is replaced with defaults but keeps the current Enable state, so a
        // reset never switches the filter on or off.
        _videoSource.SettingsCommon.ColorSaturationFilterSettings =
            new VideoColorSaturationFilterSettings { Enabled = this.Enable };

        _videoSource.UpdateProcessingTransforms();

        // Refreshes the slider from the new default factor, again scaled to percent.
        this.Saturation.Value = _videoSource.SettingsCommon.ColorSaturationFilterSettings.Saturation * 100;
    }
}
