/*
 * Exposes the denoise filter settings of a VideoSource to the UI as an enable flag plus six
 * bounded entries, and writes each edit back into the source's DenoiseFilterSettings. Each entry
 * is built with this view model as its change handler and its property name as tag, so the two
 * ValueChanged overloads can route a change to the matching settings field. Writes are followed by
 * UpdateProcessingTransforms so the video source picks them up. ResetToDefaults swaps in a fresh
 * settings object and then pushes its values back into the entries.
 */
using System;
using System.Windows.Input;
using MelraLin.Collect.Core.Video;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Settings.Camera;

/// <summary>
/// Implements the settings panel for the denoise filter
/// </summary>
public sealed class CameraSettingsEntryDenoiseVM
: ReactiveObject
, ICameraSettingsEntryDenoiseVM
, IHandleValueChangedHandler<float, string>
, IHandleValueChangedHandler<int, string>
{
	private readonly VideoSource _videoSource;

	private bool _enable;
	private ICommand _resetToDefaultsCommand = null!;
	/// <summary>
	/// Settings object that Enable and ValueChanged write into; read from SettingsCommon in the
	/// constructor and replaced together with it on reset.
	/// </summary>
	private VideoDenoiseFilterSettings _videoDenoiseFilterSettings;


	public CameraSettingsEntryDenoiseVM(VideoSource videoSource)
	{
		ArgumentNullException.ThrowIfNull(videoSource);

		// Both fields must be set before Enable is assigned, because the Enable setter writes into
		// the settings and calls UpdateProcessingTransforms on the source.
		_videoSource = videoSource;
		_videoDenoiseFilterSettings = videoSource.SettingsCommon.DenoiseFilterSettings;

		Enable = _videoDenoiseFilterSettings.Enabled;

		// The tag given here is what ValueChanged switches on, so it must stay equal to the
		// property name.
		NoiseLevel = new SettingsEntryFloatVM<string>(this, nameof(NoiseLevel))
		{
			Min = 0.01f,
			Max = 1f,
			Value = _videoDenoiseFilterSettings.NoiseLevel
		};

		LerpCoefficient = new SettingsEntryFloatVM<string>(this, nameof(LerpCoefficient))
		{
			Min = 0f,
			Max = 1f,
			Value = _videoDenoiseFilterSettings.LerpCoefficient
		};

		WeightThreshold = new SettingsEntryFloatVM<string>(this, nameof(WeightThreshold))
		{
			Min = 0f,
			Max = 1f,
			Value = _videoDenoiseFilterSettings.WeightThreshold
		};

		CounterThreshold = new SettingsEntryFloatVM<string>(this, nameof(CounterThreshold))
		{
			Min = 0f,
			Max = 1f,
			Value = _videoDenoiseFilterSettings.CounterThreshold
		};

		GaussianSigma = new SettingsEntryFloatVM<string>(this, nameof(GaussianSigma))
		{
			Min = 1f,
			Max = 10f,
			Value = _videoDenoiseFilterSettings.GaussianSigma
		};

		WindowRadius = new SettingsEntryIntVM<string>(this, nameof(WindowRadius))
		{
			Min = 1,
			Max = 10,
			Value = _videoDenoiseFilterSettings.WindowRadius
		};
	}

	/// <inheritdoc />
	public SettingsEntryFloatVM CounterThreshold { get; }

	/// <inheritdoc />
	public bool Enable
	{
		get => _enable;
		set
		{
			this.RaiseAndSetIfChanged(ref _enable, value);
			_videoDenoiseFilterSettings.Enabled = value;
			_videoSource.UpdateProcessingTransforms();
		}
	}

	/// <inheritdoc />
	public SettingsEntryFloatVM GaussianSigma { get; }

	/// <inheritdoc />
	public SettingsEntryFloatVM LerpCoefficient { get; }

	/// <inheritdoc />
	public SettingsEntryFloatVM NoiseLevel { get; }

	/// <inheritdoc />
	public ICommand ResetToDefaultsCommand
		// ReSharper disable once ConvertToLambdaExpression
		=> _resetToDefaultsCommand ??= ReactiveCommand.Create(ResetToDefaults);

	/// <inheritdoc />
	public SettingsEntryFloatVM WeightThreshold { get; }

	/// <inheritdoc />
	public SettingsEntryIntVM WindowRadius { get; }

	/// <inheritdoc />
	public void ValueChanged(
		float value,
		string tag,
		bool updating)
	{
		// Each case names one float entry; WindowRadius is an int entry handled by the other
		// overload, so its tag would reach the default branch here and throw.
		switch (tag)
		{
			case nameof(NoiseLevel):
				_videoDenoiseFilterSettings.NoiseLevel = value;
				break;

			case nameof(LerpCoefficient):
				_videoDenoiseFilterSettings.LerpCoefficient = value;
				break;

			case nameof(WeightThreshold):
				_videoDenoiseFilterSettings.WeightThreshold = value;
				break;

			case nameof(CounterThreshold):
				_videoDenoiseFilterSettings.CounterThreshold = value;
				break;

			case nameof(GaussianSigma):
				_videoDenoiseFilterSettings.GaussianSigma = value;
				break;

			default:
				throw new ArgumentOutOfRangeException(nameof(tag));
		}

		// Runs for every matched tag; the updating flag is not consulted, so every notification
		// re-applies the transforms.
		_videoSource.UpdateProcessingTransforms();
	}

	/// <inheritdoc />
	public void ValueChanged(
		int value,
		string tag,
		bool updating)
	{
		// Only WindowRadius is copied; any other tag leaves the settings unchanged, yet the
		// transforms are still refreshed below.
		if (tag == nameof(WindowRadius))
		{
			_videoDenoiseFilterSettings.WindowRadius = value;
		}

		_videoSource.UpdateProcessingTransforms();
	}

	private void ResetToDefaults()
	{
		var settings = _videoSource.SettingsCommon;
		// The new object keeps only the current Enabled flag; assigning it to the field as well
		// makes later ValueChanged writes go to it rather than to the replaced settings.
		settings.DenoiseFilterSettings = _videoDenoiseFilterSettings = new() { Enabled = Enable };
		_videoSource.UpdateProcessingTransforms();

		// Copies the defaults into the entries so the panel shows what the filter now uses.
		NoiseLevel.Value = _videoDenoiseFilterSettings.NoiseLevel;
		LerpCoefficient.Value = _videoDenoiseFilterSettings.LerpCoefficient;
		WeightThreshold.Value = _videoDenoiseFilterSettings.WeightThreshold;
		CounterThreshold.Value = _videoDenoiseFilterSettings.CounterThreshold;
		GaussianSigma.Value = _videoDenoiseFilterSettings.GaussianSigma;
		WindowRadius.Value = _videoDenoiseFilterSettings.WindowRadius;
	}
}
