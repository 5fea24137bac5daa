using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Collect.Video;

/// <summary>
/// Runs a single codec self-test against an encoder profile.
///
/// The executor is the sole place that actually initializes hardware encoders,
/// so it is also the single chokepoint that must enforce the crash guard —
/// every test must pair with a durable started/finished marker. Wrapping the
/// whole pass in the marker flow was insufficient: a pull-the-plug during the
/// GPU probe (before the pass reaches the command list / profile loop) would
/// crash without ever writing a marker and repeat every launch.
/// </summary>
public interface IEncoderTestExecutor
{
    /// <summary>
    /// Run a self-test against the given encoder profile.
    /// </summary>
    /// <returns>
    /// <c>true</c> if the test itself completed (even if the encoder didn't
    /// produce valid output) — i.e. a durable FINISHED marker was written.
    /// <c>false</c> if the guard refused the test (marker write failed) — caller
    /// MUST abort the pass so the crash-proof invariant is preserved.
    /// </returns>
    bool RunTest(IVideoEncoderProfile profile);
}
