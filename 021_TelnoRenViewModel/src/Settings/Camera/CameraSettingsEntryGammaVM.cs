/*
 * Binds a VideoSource's gamma filter settings to the UI through an enable flag, a gamma entry
 * limited to 0 to 2.4, and a preset choice. Picking a preset sets the transfer mode and, for the
 * fixed power-law presets, the gamma value; editing the gamma entry directly switches the mode to
 * power law. ResetValues derives the displayed preset back from the stored mode and gamma, and
 * runs both at construction and after a reset to defaults. The _isInitializing flag keeps
 * constructor-time values from being written back to the settings.
 */
using System;
using System.Windows.Input;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Core;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Settings.Camera;

/// <summary>
/// Implements the settings panel for the gamma filter
/// </summary>
public sealed class CameraSettingsEntryGammaVM
	: ReactiveObject
		, ICameraSettingsEntryGammaVM
		, IHandleValueChangedHandler<float, string>
{
	private readonly VideoSource _videoSource;
	/// <summary>
	/// True only while the constructor runs; during that time ValueChanged ignores changes and
	/// SelectedPreset does not apply presets.
	/// </summary>
	private readonly bool _isInitializing;

	private bool _enable;
	private bool _showCustomGammaInput;
	private GammaPreset _selectedPreset;
	private ICommand _resetToDefaultsCommand = null!;

	public CameraSettingsEntryGammaVM(VideoSource videoSource)
	{
		_isInitializing = true;

		_videoSource = videoSource;

		// _videoSource must already be set here, because the Enable setter writes the flag into
		// its settings and refreshes its transforms.
		Enable = _videoSource.SettingsCommon.GammaFilterSettings.Enabled;

		Gamma = new SettingsEntryFloatVM<string>(this, nameof(Gamma))
		{
			Min = 0f,
			Max = 2.4f,
			Value = _videoSource.SettingsCommon.GammaFilterSettings.Gamma
		};

		ResetValues();

		_isInitializing = false;
	}

	/// <inheritdoc />
	public SettingsEntryFloatVM<string> Gamma { get; }

	/// <inheritdoc />
	public bool Enable
	{
		get => _enable;
		set
		{
			this.RaiseAndSetIfChanged(ref _enable, value);
			_videoSource.SettingsCommon.GammaFilterSettings.Enabled = value;
			_videoSource.UpdateProcessingTransforms();
		}
	}

	/// <inheritdoc />
	public GammaPreset SelectedPreset
	{
		get => _selectedPreset;
		set
		{
			// RaiseAndSetIfChanged leaves the field as it was when the new preset equals the old
			// one, so comparing with previousValue tells whether ApplyPreset should run.
			var previousValue = _selectedPreset;
			this.RaiseAndSetIfChanged(ref _selectedPreset, value);

			// Only apply preset if the value actually changed and we're not initializing
			if (!Equals(previousValue, _selectedPreset) && !_isInitializing)
			{
				ApplyPreset(value);
			}
		}
	}

	/// <inheritdoc />
	public bool ShowCustomGammaInput
	{
		get => _showCustomGammaInput;
		private set => this.RaiseAndSetIfChanged(ref _showCustomGammaInput, value);
	}

	/// <inheritdoc />
	public ICommand ResetToDefaultsCommand
		// ReSharper disable once ConvertToLambdaExpression
		=> _resetToDefaultsCommand ??= ReactiveCommand.Create(ResetToDefaults);

	/// <inheritdoc />
	public void ValueChanged(
		float value,
		string tag,
		bool updating)
	{
		if (_isInitializing)
		{
			return;
		}

		// Only a final value (updating false) is stored; writing a gamma also sets TransferMode to
		// PowerLaw, so an edit made while Srgb or Rec709 is selected changes the stored mode.
		if (tag == nameof(Gamma) && !updating)
		{
			_videoSource.SettingsCommon.GammaFilterSettings.Gamma = value;
			_videoSource.SettingsCommon.GammaFilterSettings.TransferMode = GammaTransferMode.PowerLaw;
			_videoSource.UpdateProcessingTransforms();
		}
	}

	private void ApplyPreset(GammaPreset preset)
	{
		// Srgb and Rec709 set only the transfer mode and keep the stored gamma; the three fixed
		// power-law presets write their gamma into both the settings and the entry so the panel
		// shows it. A preset not listed changes nothing but still refreshes the transforms below.
		switch (preset)
		{
			case GammaPreset.Srgb:
				_videoSource.SettingsCommon.GammaFilterSettings.TransferMode = GammaTransferMode.Srgb;
				ShowCustomGammaInput = false;
				break;

			case GammaPreset.Rec709:
				_videoSource.SettingsCommon.GammaFilterSettings.TransferMode = GammaTransferMode.Rec709;
				ShowCustomGammaInput = false;
				break;

			case GammaPreset.PowerLaw125:
				_videoSource.SettingsCommon.GammaFilterSettings.TransferMode = GammaTransferMode.PowerLaw;
				_videoSource.SettingsCommon.GammaFilterSettings.Gamma = 1.25f;
				Gamma.Value = 1.25f;
				ShowCustomGammaInput = false;
				break;

			case GammaPreset.PowerLaw16:
				_videoSource.SettingsCommon.GammaFilterSettings.TransferMode = GammaTransferMode.PowerLaw;
				_videoSource.SettingsCommon.GammaFilterSettings.Gamma = 1.6f;
				Gamma.Value = 1.6f;
				ShowCustomGammaInput = false;
				break;

			case GammaPreset.PowerLaw22:
				_videoSource.SettingsCommon.GammaFilterSettings.TransferMode = GammaTransferMode.PowerLaw;
				_videoSource.SettingsCommon.GammaFilterSettings.Gamma = 2.2f;
				Gamma.Value = 2.2f;
				ShowCustomGammaInput = false;
				break;

			case GammaPreset.CustomPowerLaw:
				_videoSource.SettingsCommon.GammaFilterSettings.TransferMode = GammaTransferMode.PowerLaw;
				// Keep current gamma value
				ShowCustomGammaInput = true;
				break;
		}

		_videoSource.UpdateProcessingTransforms();
	}

	/// <summary>
	/// Maps the stored mode and gamma back to a preset: PowerLaw with gamma 1.6 gives PowerLaw16,
	/// PowerLaw with 1.0 gives CustomPowerLaw, and Srgb gives Srgb whatever the gamma.
	/// </summary>
	private GammaPreset DetermineCurrentPreset()
	{
		var transferMode = _videoSource.SettingsCommon.GammaFilterSettings.TransferMode;
		var gamma = _videoSource.SettingsCommon.GammaFilterSettings.Gamma;

		switch (transferMode)
		{
			case GammaTransferMode.Srgb:
				return GammaPreset.Srgb;

			case GammaTransferMode.Rec709:
				return GammaPreset.Rec709;

			case GammaTransferMode.PowerLaw:
				// Tolerance of 0.01 absorbs float rounding; e.g. 1.255 still reads as PowerLaw125, while
				// 1.27 becomes Custom.
				if (Math.Abs(gamma - 1.25f) < 0.01f) return GammaPreset.PowerLaw125;
				if (Math.Abs(gamma - 1.6f) < 0.01f) return GammaPreset.PowerLaw16;
				if (Math.Abs(gamma - 2.2f) < 0.01f) return GammaPreset.PowerLaw22;
				return GammaPreset.CustomPowerLaw;

			// Unknown transfer modes fall back to the Srgb preset.
			default:
				return GammaPreset.Srgb;
		}
	}

	private void ResetValues()
	{
		Gamma.Value = _videoSource.SettingsCommon.GammaFilterSettings.Gamma;
		// Sets the backing field rather than SelectedPreset so ApplyPreset does not run and
		// rewrite the settings just read; the change is announced by hand at the end.
		_selectedPreset = DetermineCurrentPreset();
		ShowCustomGammaInput = _selectedPreset == GammaPreset.CustomPowerLaw;
		this.RaisePropertyChanged(nameof(SelectedPreset));
	}

	private void ResetToDefaults()
	{
		// The new settings object keeps only the current Enabled flag; transfer mode and gamma
		// come from its defaults, which ResetValues then shows.
		_videoSource.SettingsCommon.GammaFilterSettings = new()
		{
			Enabled = Enable,
		};

		_videoSource.UpdateProcessingTransforms();
		ResetValues();
	}
}
