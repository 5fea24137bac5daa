using MotionCatalyst.Settings.Capture;
using System;

using static MelraLin.Utils.Types.Extensions.TimeSpanExtensions;

namespace MotionCatalyst.Settings
{
	/// <summary>
	/// Playback settings taken from capture settings when the object is built; later changes to the
	/// capture settings are not copied across.
	/// </summary>
	public sealed class InstantReplaySettings
	{
		public InstantReplaySettings(CaptureSettings settings)
		{
			// A zero rate, or one within Double.Epsilon of zero, is replaced by 0.5, so a stored
			// zero never yields a replay that does not advance.
			this.Rate = Math.Abs(settings.InstantReplayRate) < Double.Epsilon
				? 0.5
				: settings.InstantReplayRate;
			this.UpdateRate = settings.InstantReplayUpdateRateMilliseconds.ms();
			this.StartPaused = false;
			this.Loop = false;
		}
		public TimeSpan UpdateRate { get; set; }
		public Double Rate { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether StartPaused.
		/// </summary>
		public Boolean StartPaused { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether Loop.
		/// </summary>
		public Boolean Loop { get; set; }
	}
}
