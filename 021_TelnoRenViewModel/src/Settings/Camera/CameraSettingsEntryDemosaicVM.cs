namespace TelnoRen.ViewModel.Settings.Camera;

using System;
using MelraLin.Video.Core;
using MelraLin.Collect.Core.Video;
using ReactiveUI;
using Splat;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

/// <summary>
/// Camera settings VM for the demosaic processing filter
/// </summary>
public sealed class CameraSettingsEntryDemosaicVM : 
    ReactiveObject,
    ICameraSettingsEntryDemosaicVM,
    IDisposable,
    IHandleValueChangedHandler<string, DemosaicAlgorithmEnum>
{
    readonly MelraLin.Collect.Core.Video.VideoSource _videoSource;
    private VideoDemosaicFilterSettings _videoDemosaicFilterSettings;
    private SettingsEntryEnumerationVM<DemosaicAlgorithmEnum> _algorithm;
    private System.Windows.Input.ICommand? _resetToDefaultsCommand;

    /// <summary>
    /// Initializes a new instance of the CameraSettingsEntryDemosaicVM class.
    /// </summary>
    /// <param name="videoSource">source of the video</param>
    public CameraSettingsEntryDemosaicVM(MelraLin.Collect.Core.Video.VideoSource videoSource)
    {
        ArgumentNullException.ThrowIfNull(videoSource, nameof(videoSource));

        _videoSource = videoSource;
        
        // Keeps a reference to the source's settings object, so algorithm changes write straight
        // into it.
        _videoDemosaicFilterSettings = videoSource.SettingsCommon.DemosaicFilterSettings;

        _algorithm = new SettingsEntryEnumerationVM<DemosaicAlgorithmEnum>(
            this,
            _videoDemosaicFilterSettings.Algorithm);
    }

    #region ICameraSettingsEntryDemosaicVM

    /// <summary>
    /// Gets the current demosaic algorithm setting.
    /// </summary>
    public SettingsEntryEnumerationVM<DemosaicAlgorithmEnum> Algorithm => _algorithm;

    /// <summary>
    /// Command to reset demosaic settings to defaults.
    /// </summary>
    public System.Windows.Input.ICommand ResetToDefaultsCommand =>
        _resetToDefaultsCommand ??= ReactiveCommand.Create(ResetToDefaults);

    #endregion

    #region IHandleValueChangedHandler<string,DemosaicAlgorithmEnum>

    /// <summary>
    /// Handles value changes from the demosaic algorithm combobox.
    /// </summary>
    /// <param name="value">The string value from the combobox.</param>
    /// <param name="tag">Optional tag.</param>
    /// <param name="updating">Value to indicate that the value is being updated and may change.</param>
    public void ValueChanged(string value, DemosaicAlgorithmEnum tag, bool updating)
    {
        // Strings that do not parse as an algorithm name are ignored and leave the settings
        // unchanged; the tag and updating flag are not used.
        if (Enum.TryParse<DemosaicAlgorithmEnum>(value, out var algorithm))
        {
            _videoDemosaicFilterSettings.Algorithm = algorithm;
            _videoSource.UpdateProcessingTransforms();
        }
    }

    #endregion

    /// <summary>
    /// Disposes of managed resources used by this instance.
    /// </summary>
    public void Dispose()
    {
    }

    private void ResetToDefaults()
    {
        // A new defaults object replaces the source's settings, and the local reference is
        // repointed at it so later changes reach the object in use.
        _videoSource.SettingsCommon.DemosaicFilterSettings = _videoDemosaicFilterSettings = new VideoDemosaicFilterSettings();

        _videoSource.UpdateProcessingTransforms();

        // The entry VM is rebuilt rather than updated so the combobox shows the default algorithm,
        // and the property change lets the view rebind to it.
        this._algorithm = new SettingsEntryEnumerationVM<DemosaicAlgorithmEnum>(
            this,
            _videoDemosaicFilterSettings.Algorithm);
        this.RaisePropertyChanged(nameof(Algorithm));
    }
}
