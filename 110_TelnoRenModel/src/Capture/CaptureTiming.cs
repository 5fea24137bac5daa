/*
 * Builds time windows around a trigger point from capture settings. Both intervals read their
 * durations through Settings and SettingsVolatile, which pick, on every access, either the
 * injected real settings or built-in stress settings depending on AfterburnerEnabled.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Capture;
using MelraLin.Utils.Types;
using TelnoRen.Model.ProgramSettings.Capture;

namespace TelnoRen.Model.Capture
{
	public class CaptureTiming : ICaptureTiming
	{
		public CaptureTiming(ICaptureSettings realCaptureSettings)
		{
			_realCaptureSettings = realCaptureSettings ?? throw new ArgumentNullException(nameof(realCaptureSettings));
		}

		/// <summary>
		/// Starts at the trigger minus the pre-trigger duration and ends at the trigger minus the
		/// largest video and data delay. For example, trigger 10 s, 2 s before and 0.5 s delay give
		/// [8 s, 9.5 s].
		/// </summary>
		public TimeInterval GetCheckDataInterval(TimeSpan triggerPoint)
		{
			TimeSpan maxPreTriggerDataDuration = Settings.DurationBeforeTrigger;
			TimeSpan maxPreTriggerDataTimeStart = triggerPoint - maxPreTriggerDataDuration;
			TimeSpan maxPreTriggerDataTimeEnd = triggerPoint - SettingsVolatile.MaxVideoAndDataDelay;

			return new TimeInterval(maxPreTriggerDataTimeStart, maxPreTriggerDataTimeEnd);
		}

		/// <summary>
		/// Spans from the pre-trigger duration before the trigger to the post-trigger duration
		/// after it. For example, trigger 10 s, 2 s before and 3 s after give [8 s, 13 s].
		/// </summary>
		public TimeInterval GetCaptureTimeInterval(TimeSpan systemTriggerPoint)
		{
			TimeSpan preTriggerDuration = Settings.DurationBeforeTrigger;
			TimeSpan postTriggerDuration = Settings.DurationAfterTrigger;

			return new TimeInterval(systemTriggerPoint - preTriggerDuration, systemTriggerPoint + postTriggerDuration);
		}

		#region Private

		private bool AfterburnerEnabled { get; }

		#region Settings

		public ICaptureSettings Settings => AfterburnerEnabled ? _stressCaptureSettings : _realCaptureSettings;

		private readonly ICaptureSettings _realCaptureSettings;
		/// <summary>
		/// The stress settings are created for each instance, while the real ones come from the
		/// constructor.
		/// </summary>
		private readonly ICaptureSettings _stressCaptureSettings = new CaptureSettingsStress();
		public ICaptureSettingsVolatile SettingsVolatile => AfterburnerEnabled ? _stressCaptureSettingsVolatile : _realCaptureSettingsVolatile;

		private readonly ICaptureSettingsVolatile _realCaptureSettingsVolatile = new CaptureSettingsVolatileReal();
		private readonly ICaptureSettingsVolatile _stressCaptureSettingsVolatile = new CaptureSettingsVolatileStress();

		#endregion

		#endregion
	}
}
