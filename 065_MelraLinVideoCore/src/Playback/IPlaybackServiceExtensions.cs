/*
 * Extension methods that route play, pause, seek, stop and frame stepping on a playback service to
 * its timeline player. StartOrPause rewinds to zero first when a non-looping player sits exactly
 * at its end, so starting replays instead of halting at once. StepPercent turns a fraction of the
 * clip into a frame count before stepping.
 */
using MelraLin.TimeLine;
using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Logging;
using TimeSpanExtensions = MelraLin.Utils.Types.Extensions.TimeSpanExtensions;
namespace MelraLin.Video.Core.Playback;

public static class IPlaybackServiceExtensions
{
	public static IDisposable CreateTemporaryPause(this IPlaybackService playbackService)
	{
		return playbackService.Player.TemporaryPause();
	}

	public static void Pause(this IPlaybackService playbackService)
	{
		playbackService.Player.Pause();
	}

    
	public static void StartOrPause(this IPlaybackService playbackService)
    {
        TimeLinePlayer2 player = playbackService.Player;
        if (player.IsDisposed) return;
        if (!player.Loop &&
			player.Position.Value == player.Duration.Value) {
			player.Seek(TimeSpanExtensions.ms(0));
			
		}
		player.StartOrPause();
    }

    public static void Play(this IPlaybackService playbackService)
    {
        playbackService.Player.Start();
    }

	public static void Seek(this IPlaybackService playbackService, TimeSpan ms)
	{
		playbackService.Player.Seek(ms);
	}

    public static void Stop(this IPlaybackService playbackService)
    {
        playbackService.Player.Stop(true);
    }

	public static void StepFrames(this IPlaybackService playbackService, int i)
	{
		playbackService.Player.Step(i);
	}

    public static void StepPercent(this IPlaybackService playbackService, double i)
    {
        try {
            int maxFramesAsMillis = Convert.ToInt32(playbackService.Duration.Value.TotalMilliseconds);
            double resMilli = playbackService.Resolution.Value.TotalMilliseconds;
            // Frame count is the duration divided by the frame resolution, rounded up, and a
            // resolution under 0.001 ms gives 0 so nothing is divided by zero. For example, 10000
            // ms at 33.3 ms per frame gives 301 frames, and i = 0.1 steps 30.
            int maxIntFrames = Math.Abs(resMilli) < .001 ? 0 : Convert.ToInt32(Math.Ceiling(maxFramesAsMillis / resMilli));
            int iPow = (int)(i * maxIntFrames);
            playbackService.StepFrames(iPow);
        }
        catch(Exception ex) {
            // Any exception, such as a duration too large for Int32 in Convert.ToInt32, is logged
            // and the step falls back to one frame forward.
            Log.Model.Error(ex, "Failed");
            playbackService.StepFrames(1);
        }
    }
    
}
