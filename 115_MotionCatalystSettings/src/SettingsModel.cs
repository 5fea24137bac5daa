/*
 * Gathers one instance of every settings file type into a single model. The parameterless
 * constructor builds defaults with no directory, so their Save calls write nothing and only warn
 * and raise Saved. The directory constructor loads every file from the directory, turns on
 * hardware auto-save and refreshes each video source. It then saves everything, so files that were
 * missing are written out with defaults. SetDefaultSettingsForBranding turns on capture triggers
 * for some brandings.
 */
#nullable enable
using System;
using System.IO;
using MotionCatalyst.Settings.Capture;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings.Program;
using MotionCatalyst.Settings.Video;
using TelnoRen.Licensing.Core;

namespace MotionCatalyst.Settings
{
	public sealed class SettingsModel : ISettingsModel
	{
		/// <remarks>
		/// Default settings in memory use settings directory set to <see langword="null"/>,
		/// because the model only keeps in-memory settings instances
		/// with the concept of the directory that they were loaded from
		/// i.e. the concept of storage unrelated to deserialization.
		///
		/// When the model is loaded from a folder,
		/// the directory is stored together with other settings.
		/// However, default settings are not stored anywhere
		/// since there's no concept of default directory.
		/// </remarks>
		public DirectoryInfo SettingsDirectory { get; } = null!;
		/// <summary>
		/// Every instance created here has no file path, so saving this model never touches disk.
		/// </summary>
		public SettingsModel()
		{
			Debug = new();
			General = new();
			Hardware = new();
			Video = new();
			Capture = new();
			Mail = new();
			Lesson = new();
			Notifications = new();
			Windows = new();
			Gui = new();
			Privacy = new();
			DeviceLayout = new();
			MotionCaptureSettings = new();
			Station = new();
			StationCalibration = new();
		}

		/// <summary>
		/// throwOnFailure goes to every Load. With true, the first file that cannot be read is
		/// rethrown after logging, and construction stops there.
		/// </summary>
		public SettingsModel(DirectoryInfo directory, bool throwOnFailure = false)
		{
			ArgumentNullException.ThrowIfNull(directory);
			SettingsDirectory = directory;
			Debug = DebugSettings.Load(directory, throwOnFailure);
			General = GeneralSettings.Load(directory, throwOnFailure);
			Hardware = HardwareSettings.Load(directory, throwOnFailure);
			Video = VideoCaptureSettings.Load(directory, throwOnFailure);
			Capture = CaptureSettings.Load(directory, throwOnFailure);
			Mail = MailSettings.Load(directory, throwOnFailure);
			Lesson = LessonSettings.Load(directory, throwOnFailure);
			Notifications = NotificationSettings.Load(directory, throwOnFailure);
			Windows = WindowSettings.Load(directory, throwOnFailure);
			Gui = GuiSettings.Load(directory, throwOnFailure);
			Privacy = PrivacySettings.Load(directory, throwOnFailure);
			DeviceLayout = DeviceLayoutSettings.Load(directory, throwOnFailure);
			MotionCaptureSettings = MotionCaptureSettings.Load(directory, throwOnFailure);
			Station = StationSettings.Load(directory, throwOnFailure);
			StationCalibration = StationCalibrationSettings.Load(directory, throwOnFailure);
			Hardware.SetAutoSave();
			// AllVideoSources has already removed duplicate identifiers, so each distinct source
			// is updated once.
			foreach (var videoSource in Video.AllVideoSources())
			{
				videoSource.UpdateProcessingTransforms();
			}

			// Writes all fifteen files back. A directory that lacked some files ends up with every
			// file present, and failures to write are logged rather than thrown.
			Save();
		}

		public CaptureSettings Capture { get; }

		public DebugSettings Debug { get; }

		public GeneralSettings General { get; }

		public GuiSettings Gui { get; }

		public PrivacySettings Privacy { get; }

		public HardwareSettings Hardware { get; }

		public LessonSettings Lesson { get; }

		public MailSettings Mail { get; }

		public NotificationSettings Notifications { get; }

		public VideoCaptureSettings Video { get; }

		public WindowSettings Windows { get; }

		public DeviceLayoutSettings DeviceLayout { get; }

		public MotionCaptureSettings MotionCaptureSettings { get; }

		public StationSettings Station { get; }

		public StationCalibrationSettings StationCalibration { get; }

		/// <summary>
		/// Only HighJump and the two pole vault brandings set a trigger, and only to true; triggers
		/// already on are never turned off. The other listed brandings change nothing. Any unlisted
		/// value throws before Capture is saved.
		/// </summary>
		public void SetDefaultSettingsForBranding(MotionCatalystLicense.LicenseSoftwareBranding branding)
		{
			switch (branding)
			{
				case MotionCatalystLicense.LicenseSoftwareBranding.HighJump:
					Capture.UseJumpOffTrigger = true;
					break;
				case MotionCatalystLicense.LicenseSoftwareBranding.PolevaultAndPoleplant:
				case MotionCatalystLicense.LicenseSoftwareBranding.PolevaultAndPoleplant2019:
					Capture.UseCopDistributionShiftTrigger = true;
					break;
				case MotionCatalystLicense.LicenseSoftwareBranding.Sprints:
				case MotionCatalystLicense.LicenseSoftwareBranding.PolevaultBasic:
				case MotionCatalystLicense.LicenseSoftwareBranding.GeneralPhysicalData:
				case MotionCatalystLicense.LicenseSoftwareBranding.MotionAug:
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(branding), branding, null);
			}

			Capture.Save();
		}

		/// <summary>
		/// The files save independently. Because Save(string) logs and swallows write errors, one
		/// failing file does not stop the rest.
		/// </summary>
		public void Save()
		{
			Debug.Save();
			General.Save();
			Hardware.Save();
			Video.Save();
			Capture.Save();
			Mail.Save();
			Lesson.Save();
			Notifications.Save();
			Windows.Save();
			Gui.Save();
			Privacy.Save();
			DeviceLayout.Save();
			MotionCaptureSettings.Save();
			Station.Save();
			StationCalibration.Save();
		}
	}
}
