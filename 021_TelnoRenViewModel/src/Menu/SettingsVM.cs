/*
 * Groups the camera, general, hardware and screen settings view models into one settings view
 * model, rejecting any null, and holds the currently selected settings category.
 */
using System;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.ViewModel.Interfaces;


namespace TelnoRen.ViewModel.Menu
{
	public class SettingsVM : ReactiveUI.ReactiveObject, ISettingsVM
	{
		#region Properties.

		public ICameraSettingsVM CameraSettings { get; }

		public IGeneralSettingsVM GeneralSettings { get; }

		public IHardwareSettingsVM Hardware { get; }

		public IScreenSettingsVM ScreenSettings { get; }

		/// <summary>
		/// A plain auto-property, so changing it raises no property-change notification.
		/// </summary>
		public SettingsCategory SelectedCategory { get; set; }

		#endregion // Properties.

		public SettingsVM(
			ICameraSettingsVM cameraSettings,
			IGeneralSettingsVM generalSettingsVM,
			IHardwareSettingsVM hardwareSettingsVM,
			IScreenSettingsVM screenSettingsVM)
		{
			CameraSettings =
				cameraSettings ?? throw new ArgumentNullException(nameof(cameraSettings));

			GeneralSettings =
				generalSettingsVM ?? throw new ArgumentNullException(nameof(generalSettingsVM));

			Hardware =
				hardwareSettingsVM ?? throw new ArgumentNullException(nameof(hardwareSettingsVM));

			ScreenSettings =
				screenSettingsVM ?? throw new ArgumentNullException(nameof(screenSettingsVM));
		}



		private bool _isDisposed;

		/// <summary>
		/// Only Hardware and ScreenSettings are disposed here; the flag is set even if one of them
		/// throws, so later calls return immediately.
		/// </summary>
		public void Dispose()
		{
			if (_isDisposed)
				return;

			try
			{
				Hardware.Dispose();
				ScreenSettings.Dispose();
			}
			finally
			{
				_isDisposed = true;
			}
		}
	}
}
