/*
 * Settings for instant replay: update rate, playback rate, start-paused flag and loop flag.
 */
using System;
using MelraLin.Utils.Types.Extensions;

namespace MelraLin.Video.Core
{
	public struct InstantReplaySettings
	{
		public TimeSpan UpdateRate { get; set; }
		public double Rate { get; set; }
		public bool StartPaused { get; set; }
		public bool Loop { get; set; }

		/// <summary>
		/// Default sets UpdateRate from 40.ms() and Rate to 0.5. StartPaused and Loop keep their
		/// default of false. Because this is a struct, each read of Default yields a copy.
		/// </summary>
		public static InstantReplaySettings Default = new InstantReplaySettings
		{
			UpdateRate = 40.ms(),
			Rate = 0.5
		};
	}
}
