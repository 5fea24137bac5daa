/*
 * Holds the pressure shader debug switches for a data box view as bindable properties and fills
 * them once, at construction, from a COGBoxDebugSettings instance. Values are copied one way only.
 * Setting a property raises change notification but does not write back to the settings object in
 * the code here.
 */
using MotionCatalyst.Settings.Hardware;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using static TelnoRen.ViewModel.Interfaces.DebugViewer.IDataBoxPressureAndStanceDebugViewVM;

namespace TelnoRen.ViewModel.Windows.DebugViewer;

/// <summary>
/// Represents the view model for the data box pressure and stance debugging view, providing configuration and state
/// management for pressure color levels, blur settings, and custom shader parameters.
/// </summary>
public sealed class DataBoxPressureAndStanceDebugViewVM : ReactiveObject, IDataBoxPressureAndStanceDebugViewVM
{
    /// <summary>
    /// OnSettingsChanged reads this source. It may be null, and then every property keeps its
    /// default.
    /// </summary>
    private readonly COGBoxDebugSettings _settings;

    private SettingsEntryMinMaxValueVM<uint> _pressureColorLevels;
    private bool _disablePressureShader;
    private bool _disablePressureShaderColorStep;
    private bool _useCustomPressureShaderColorLevels;
    private uint _customPressureShaderColorLevels;
    private uint _customPressureShaderBlurSize;
    private bool _disablePressureShaderBlurStep;
    private bool _useCustomPressureShaderBlurSize;

    public DataBoxPressureAndStanceDebugViewVM(COGBoxDebugSettings settings)
    {
        this._settings = settings;

        // This runs once so bindings see the stored settings from the start. Later changes to the
        // settings object are not picked up unless this is called again.
        this.OnSettingsChanged();
    }

    /// <inheritdoc />
    public SettingsEntryMinMaxValueVM<uint> PressureColorLevels { get => this._pressureColorLevels; set => this.RaiseAndSetIfChanged(ref _pressureColorLevels, value); }

    /// <inheritdoc />
    public bool DisablePressureShader { get => this._disablePressureShader; set => this.RaiseAndSetIfChanged(ref _disablePressureShader, value); }

    /// <inheritdoc />
    public bool DisablePressureShaderColorStep { get => this._disablePressureShaderColorStep; set => this.RaiseAndSetIfChanged(ref _disablePressureShaderColorStep, value); }

    /// <inheritdoc />
    public bool UseCustomPressureShaderColorLevels { get => this._useCustomPressureShaderColorLevels; set => this.RaiseAndSetIfChanged(ref _useCustomPressureShaderColorLevels, value); }

    /// <inheritdoc />
    public uint CustomPressureShaderColorLevels { get => this._customPressureShaderColorLevels; set => this.RaiseAndSetIfChanged(ref _customPressureShaderColorLevels, value); }

    /// <inheritdoc />
    public uint CustomPressureShaderBlurSize { get => this._customPressureShaderBlurSize; set => this.RaiseAndSetIfChanged(ref _customPressureShaderBlurSize, value); }

    /// <inheritdoc />
    public bool DisablePressureShaderBlurStep { get => this._disablePressureShaderBlurStep; set => this.RaiseAndSetIfChanged(ref _disablePressureShaderBlurStep, value); }

    /// <inheritdoc />
    public bool UseCustomPressureShaderBlurSize { get => this._useCustomPressureShaderBlurSize; set => this.RaiseAndSetIfChanged(ref _useCustomPressureShaderBlurSize, value); }

    private void OnSettingsChanged()
    {
        // Reads the field once into a local for the null check and the copies below.
        var settings = this._settings;

        if (settings == null)
        {
            return;
        }

        // Each assignment goes through the property setter, so RaiseAndSetIfChanged raises a
        // change notification only when the new value differs from the current one.
        this.DisablePressureShader = settings.DisablePressureShader;
        this.DisablePressureShaderColorStep = settings.DisablePressureShaderColorStep;
        this.DisablePressureShaderBlurStep = settings.DisablePressureShaderBlurStep;
        this.UseCustomPressureShaderColorLevels = settings.UseCustomPressureShaderColorLevels;
        this.UseCustomPressureShaderBlurSize = settings.UseCustomPressureShaderBlurSize;
        // The custom level and blur values are copied even when their Use flags are false, so both
        // are kept whichever mode is active.
        this.CustomPressureShaderColorLevels = settings.CustomPressureShaderColorLevels;
        this.CustomPressureShaderBlurSize = settings.CustomPressureShaderBlurSize;
    }
}
