/*
 * Binds one video source's lens-correction filter settings to three coefficient entries and two
 * switches. Each change, from the Enable and ShowGrid setters or from the K1–K3 entries reporting
 * back through ValueChanged with their tag, is written straight into the source's
 * LensCorrectFilterSettings. UpdateProcessingTransforms follows each write, so processing picks up
 * the change. Reset swaps in a fresh settings object, keeping only the current enabled state, and
 * then zeroes the UI values.
 */
using System.Windows.Input;
using MelraLin.Collect.Core.Video;
using MelraLin.WPF;
using MelraLin.WpfFramework.VM;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Settings.Camera
{
	public sealed class CameraSettingsEntryLensCorrectVM : ViewModelBase, ICameraSettingsEntryLensCorrectVM,
		IHandleValueChangedHandler<float, string>
	{
		/// <summary>
		/// Video source for this settings entry
		/// </summary>
		private readonly VideoSource _videoSource;

		/// <summary>
		/// Whether this entry is enabled or not
		/// </summary>
		private bool _enable;

		private DelegateCommand _resetToDefaultsCommand;

		/// <summary>
		/// Backing field for <see cref="ShowGrid"/> property
		/// </summary>
		private bool _showGrid;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="videoSource"></param>
		public CameraSettingsEntryLensCorrectVM(VideoSource videoSource)
		{
			_videoSource = videoSource;

			// Assigning through the setters instead of the fields writes the loaded values back
			// and calls UpdateProcessingTransforms during construction.
			Enable = _videoSource.SettingsCommon.LensCorrectFilterSettings.Enabled;
			ShowGrid = _videoSource.SettingsCommon.LensCorrectFilterSettings.ShowGrid;
			// The tag string given here is what ValueChanged matches to choose the coefficient.
			// Each entry runs from -0.3 to 0.3 in 0.001 steps and shows five decimals.
			K1 =
				new SettingsEntryFloatVM<string>(this, "K1")
				{
					Min = -0.3f,
					Max = 0.3f,
					Increment = 0.001f,
					FormatString = "F5",
					ShowButtonSpinner = true,
					Value = _videoSource.SettingsCommon.LensCorrectFilterSettings.K1
				};
			K2 =
				new SettingsEntryFloatVM<string>(this, "K2")
				{
					Min = -0.3f,
					Max = 0.3f,
					Increment = 0.001f,
					FormatString = "F5",
					ShowButtonSpinner = true,
					Value = _videoSource.SettingsCommon.LensCorrectFilterSettings.K2
				};
			K3 =
				new SettingsEntryFloatVM<string>(this, "K3")
				{
					Min = -0.3f,
					Max = 0.3f,
					Increment = 0.001f,
					FormatString = "F5",
					ShowButtonSpinner = true,
					Value = _videoSource.SettingsCommon.LensCorrectFilterSettings.K3
				};
		}

		/// <see cref="ICameraSettingsEntryLensCorrectVM.K1"/>
		public SettingsEntryMinMaxValueVM<float> K1 { get; private set; }

		/// <see cref="ICameraSettingsEntryLensCorrectVM.K2"/>
		public SettingsEntryMinMaxValueVM<float> K2 { get; private set; }

		/// <see cref="ICameraSettingsEntryLensCorrectVM.K3"/>
		public SettingsEntryMinMaxValueVM<float> K3 { get; private set; }

		/// <see cref="ICameraSettingsEntryLensCorrectVM.ShowGrid"/>
		public bool ShowGrid
		{
			get => _showGrid;
			set
			{
				// The settings write and transform update run even when SetValue finds the value
				// unchanged.
				SetValue(ref _showGrid, value);
				_videoSource.SettingsCommon.LensCorrectFilterSettings.ShowGrid = value;
				_videoSource.UpdateProcessingTransforms();
			}
		}

		/// <see cref="ICameraSettingsEntryLensCorrectVM.Enable"/>
		public bool Enable
		{
			get => _enable;
			set
			{
				SetValue(ref _enable, value);
				_videoSource.SettingsCommon.LensCorrectFilterSettings.Enabled = value;
				_videoSource.UpdateProcessingTransforms();
			}
		}

		/// <see cref="ICameraSettingsEntryLensCorrectVM.ResetToDefaultsCommand"/>
		public ICommand ResetToDefaultsCommand => _resetToDefaultsCommand ??= new DelegateCommand(ResetToDefaults);

		/// <see cref="IHandleValueChangedHandler{T,T2}.ValueChanged(T,T2,bool)"/>
		public void ValueChanged(float value, string tag, bool updating)
		{
			// Tags are compared exactly. An unmatched tag changes no coefficient but still
			// refreshes the transforms, and the updating flag is not consulted.
			if (tag == "K1")
			{
				_videoSource.SettingsCommon.LensCorrectFilterSettings.K1 = value;
			}
			if (tag == "K2")
			{
				_videoSource.SettingsCommon.LensCorrectFilterSettings.K2 = value;
			}
			if (tag == "K3")
			{
				_videoSource.SettingsCommon.LensCorrectFilterSettings.K3 = value;
			}

			_videoSource.UpdateProcessingTransforms();
		}

		/// <summary>
		/// Resets the UI values to their defaults
		/// </summary>
		private void ResetValues()
		{
			K1.Value = 0;
			K2.Value = 0;
			K3.Value = 0;
			ShowGrid = false;
		}

		private void ResetToDefaults()
		{
			// Only Enabled is carried over from the current state. ShowGrid is set false, and the
			// coefficients take whatever the new object initialises them to.
			_videoSource.SettingsCommon.LensCorrectFilterSettings = new VideoLensCorrectFilterSettings
			{
				Enabled = Enable,
				ShowGrid = false
			};
			_videoSource.UpdateProcessingTransforms();
			// The UI values are zeroed only after the source already holds the replacement
			// settings.
			ResetValues();
		}
	}
}
