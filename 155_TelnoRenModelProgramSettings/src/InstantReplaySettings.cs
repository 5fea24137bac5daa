/*
 * Wraps capture settings for instant replay: the playback rate defaults to 0.5 when the stored
 * rate is zero, and the update interval is taken from the stored milliseconds.
 */
using System;
using MelraLin.Utils.Types.Extensions;
using TelnoRen.Model.ProgramSettings.Capture;

namespace TelnoRen.Model.ProgramSettings
{
   public class InstantReplaySettings
   {
      public InstantReplaySettings(CaptureSettings settings)
      {
         // A stored rate of 0 becomes 0.5, while a rate of 1.0 or a negative rate is kept as it
         // is.
         Rate = Math.Abs(settings.InstantReplayRate) < double.Epsilon ? 0.5 : settings.InstantReplayRate;
         UpdateRate = settings.InstantReplayUpdateRateMilliseconds.ms();
         StartPaused = false;
         Loop = false;
      }

      public TimeSpan UpdateRate { get; set; }
      public double Rate { get; set; }
      public bool StartPaused { get; set; }
      public bool Loop { get; set; }
   }
}
