/*
 * Binds one video source's adaptive edge-aware sharpen settings to editable entry view models. The
 * constructor seeds each entry from the settings object. Entries report edits through tagged
 * ValueChanged handlers, which write the matching setting and refresh the source's processing
 * transforms. Hand-editing a numeric value while a named profile is active switches the profile to
 * Custom and expands the panel. Choosing a named profile applies its values and reloads every
 * entry. The _isApplyingProfile flag is raised during construction, profile application and reset,
 * so that these bulk writes are not counted as hand edits.
 */
using System;
using System.Windows.Input;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Core;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Settings.Camera;

public sealed class CameraSettingsEntrySharpenAdaptiveEdgeAwareVM
	: ReactiveObject, ICameraSettingsEntrySharpenAdaptiveEdgeAwareVM, IHandleValueChangedHandler<int, string>, IHandleValueChangedHandler<float, string>,
		IHandleValueChangedHandler<string, AdaptiveFilterMode>, IHandleValueChangedHandler<string, AdaptiveEdgeAwareSharpenProfile>
{
	public CameraSettingsEntrySharpenAdaptiveEdgeAwareVM(VideoSource videoSource)
	{
		ArgumentNullException.ThrowIfNull(videoSource);

		_videoSource = videoSource;
		_settings = videoSource.SettingsCommon.AdaptiveEdgeAwareSharpenFilterSettings;
		_enable = _settings.Enabled;

		// Raised before any entry is created, so seeding entries from stored values cannot switch
		// the stored profile to Custom. It is lowered only at the end of the constructor.
		_isApplyingProfile = true;
		Radius = new SettingsEntryIntVM<string>(this, "Radius")
			{ Min = 1, Max = 8, Value = _settings.Radius };
		SigmaSpatial = new SettingsEntryFloatVM<string>(this, "SigmaSpatial")
			{ Min = 0.5f, Max = 10.0f, Value = _settings.SigmaSpatial };
		SigmaRange = new SettingsEntryFloatVM<string>(this, "SigmaRange")
			{ Min = 0.01f, Max = 0.30f, Value = _settings.SigmaRange };
		Epsilon = new SettingsEntryFloatVM<string>(this, "Epsilon")
			{ Min = 0.000001f, Max = 0.01f, Value = _settings.Epsilon };
		EdgeAdapt = new SettingsEntryFloatVM<string>(this, "EdgeAdapt")
			{ Min = 0.0f, Max = 10.0f, Value = _settings.EdgeAdapt };
		SlopeBoost = new SettingsEntryFloatVM<string>(this, "SlopeBoost")
			{ Min = 0.0f, Max = 2.0f, Value = _settings.SlopeBoost };
		Strength = new SettingsEntryFloatVM<string>(this, "Strength")
			{ Min = 0.0f, Max = 3.0f, Value = _settings.Strength };
		SaturationGuard = new SettingsEntryFloatVM<string>(this, "SaturationGuard")
			{ Min = 0.0f, Max = 1.0f, Value = _settings.SaturationGuard };
		NoiseSigma = new SettingsEntryFloatVM<string>(this, "NoiseSigma")
			{ Min = 0.0f, Max = 0.02f, Value = _settings.NoiseSigma };

		// Enumeration entries take no tag string. Their edits arrive at the ValueChanged overload
		// whose tag type is the matching enum.
		_filterMode = new SettingsEntryEnumerationVM<AdaptiveFilterMode>(
			this, _settings.FilterMode);
		_profile = new SettingsEntryEnumerationVM<AdaptiveEdgeAwareSharpenProfile>(
			this, _settings.Profile);

		_isExpanded = false;
		_isApplyingProfile = false;
	}

	private readonly VideoSource _videoSource;
	private ICommand? _resetToDefaultsCommand;
	private readonly VideoAdaptiveEdgeAwareSharpenFilterSettings _settings;
	/// <summary>
	/// Not readonly because code-driven selection changes replace the entry with a new instance.
	/// FilterMode or Profile then raises PropertyChanged so that bindings pick up the new object.
	/// </summary>
	private SettingsEntryEnumerationVM<AdaptiveFilterMode> _filterMode;
	private SettingsEntryEnumerationVM<AdaptiveEdgeAwareSharpenProfile> _profile;
	private bool _enable;
	private bool _isApplyingProfile;
	private bool _isExpanded;

	#region Properties

	public SettingsEntryIntVM Radius { get; }
	public SettingsEntryFloatVM SigmaSpatial { get; }
	public SettingsEntryFloatVM SigmaRange { get; }
	public SettingsEntryFloatVM Epsilon { get; }
	public SettingsEntryFloatVM EdgeAdapt { get; }
	public SettingsEntryFloatVM SlopeBoost { get; }
	public SettingsEntryFloatVM Strength { get; }
	public SettingsEntryFloatVM SaturationGuard { get; }
	public SettingsEntryFloatVM NoiseSigma { get; }
	public SettingsEntryEnumerationVM<AdaptiveFilterMode> FilterMode => _filterMode;
	public SettingsEntryEnumerationVM<AdaptiveEdgeAwareSharpenProfile> Profile => _profile;

	#endregion

	#region ICameraSettingsEntrySharpenAdaptiveEdgeAwareVM Properties

	public bool Enable
	{
		get => _enable;
		set
		{
			this.RaiseAndSetIfChanged(ref _enable, value);
			// The setting and the transforms are updated on every set, even when
			// RaiseAndSetIfChanged found no change.
			_settings.Enabled = value;
			_videoSource.UpdateProcessingTransforms();
		}
	}

	public bool IsExpanded
	{
		get => _isExpanded;
		set => this.RaiseAndSetIfChanged(ref _isExpanded, value);
	}

	public ICommand ResetToDefaultsCommand
	{
		// Created on first access and cached after that.
		get { return _resetToDefaultsCommand ??= ReactiveCommand.Create(ResetToDefaults); }
	}

	#endregion

	/// <summary>
	/// An unknown tag throws before any setting is written. The updating flag only defers the
	/// transform refresh; the setting and the profile switch still happen.
	/// </summary>
	public void ValueChanged(int value, string tag, bool updating)
	{
		switch (tag)
		{
			case "Radius":
				_settings.Radius = value;
				break;
			default:
				throw new ArgumentOutOfRangeException(nameof(tag));
		}

		// Example: with a named profile selected, moving Radius from 3 to 4 stores 4 and sets
		// Profile to Custom. It also rebuilds the profile entry so the selector shows Custom, and
		// expands the panel. While a profile or reset is being applied, the flag skips this block.
		if (!_isApplyingProfile && _settings.Profile != AdaptiveEdgeAwareSharpenProfile.Custom)
		{
			_settings.Profile = AdaptiveEdgeAwareSharpenProfile.Custom;
			_profile = new SettingsEntryEnumerationVM<AdaptiveEdgeAwareSharpenProfile>(
				this, _settings.Profile);
			this.RaisePropertyChanged(nameof(Profile));
			IsExpanded = true;
		}

		if (!updating)
			_videoSource.UpdateProcessingTransforms();
	}

	/// <summary>
	/// Follows the same rules as the int handler: unknown tags throw, hand edits switch to Custom,
	/// and updating defers the refresh.
	/// </summary>
	public void ValueChanged(float value, string tag, bool updating)
	{
		switch (tag)
		{
			case "SigmaSpatial":
				_settings.SigmaSpatial = value;
				break;
			case "SigmaRange":
				_settings.SigmaRange = value;
				break;
			case "Epsilon":
				_settings.Epsilon = value;
				break;
			case "EdgeAdapt":
				_settings.EdgeAdapt = value;
				break;
			case "SlopeBoost":
				_settings.SlopeBoost = value;
				break;
			case "Strength":
				_settings.Strength = value;
				break;
			case "SaturationGuard":
				_settings.SaturationGuard = value;
				break;
			case "NoiseSigma":
				_settings.NoiseSigma = value;
				break;
			default:
				throw new ArgumentOutOfRangeException(nameof(tag));
		}

		if (!_isApplyingProfile && _settings.Profile != AdaptiveEdgeAwareSharpenProfile.Custom)
		{
			_settings.Profile = AdaptiveEdgeAwareSharpenProfile.Custom;
			_profile = new SettingsEntryEnumerationVM<AdaptiveEdgeAwareSharpenProfile>(
				this, _settings.Profile);
			this.RaisePropertyChanged(nameof(Profile));
			IsExpanded = true;
		}

		if (!updating)
			_videoSource.UpdateProcessingTransforms();
	}

	/// <summary>
	/// A string that Enum.TryParse rejects changes nothing. A parsed mode is stored and applied at
	/// once, whatever updating says.
	/// </summary>
	public void ValueChanged(string value, AdaptiveFilterMode tag, bool updating)
	{
		if (Enum.TryParse<AdaptiveFilterMode>(value, out var result))
		{
			_settings.FilterMode = result;
			_videoSource.UpdateProcessingTransforms();
		}
	}

	public void ValueChanged(string value, AdaptiveEdgeAwareSharpenProfile tag, bool updating)
	{
		if (Enum.TryParse<AdaptiveEdgeAwareSharpenProfile>(value, out var result))
		{
			_settings.Profile = result;
			// Selecting Custom keeps the current values. A named profile has ApplyProfile rewrite
			// the settings, and then every entry is reloaded with the flag set. The finally block
			// clears the flag even if either call throws.
			if (result != AdaptiveEdgeAwareSharpenProfile.Custom)
			{
				_isApplyingProfile = true;
				try
				{
					_settings.ApplyProfile();
					UpdateAllFromSettings();
				}
				finally
				{
					_isApplyingProfile = false;
				}
			}
			_videoSource.UpdateProcessingTransforms();
		}
	}

	private void ResetToDefaults()
	{
		// Transforms are refreshed from the reset settings before the entries are reloaded. The
		// reload runs with the flag set so it cannot switch the profile to Custom.
		_settings.ResetToDefaults();
		_videoSource.UpdateProcessingTransforms();
		_isApplyingProfile = true;
		try
		{
			UpdateAllFromSettings();
		}
		finally
		{
			_isApplyingProfile = false;
		}
	}

	/// <summary>
	/// Copies every setting back into its entry. Numeric entries get new values. The enumeration
	/// entries are built only from a value, so they are recreated and announced instead.
	/// </summary>
	private void UpdateAllFromSettings()
	{
		Radius.Value = _settings.Radius;
		SigmaSpatial.Value = _settings.SigmaSpatial;
		SigmaRange.Value = _settings.SigmaRange;
		Epsilon.Value = _settings.Epsilon;
		EdgeAdapt.Value = _settings.EdgeAdapt;
		SlopeBoost.Value = _settings.SlopeBoost;
		Strength.Value = _settings.Strength;
		SaturationGuard.Value = _settings.SaturationGuard;
		NoiseSigma.Value = _settings.NoiseSigma;

		_filterMode = new SettingsEntryEnumerationVM<AdaptiveFilterMode>(
			this, _settings.FilterMode);
		this.RaisePropertyChanged(nameof(FilterMode));

		_profile = new SettingsEntryEnumerationVM<AdaptiveEdgeAwareSharpenProfile>(
			this, _settings.Profile);
		this.RaisePropertyChanged(nameof(Profile));
	}
}
