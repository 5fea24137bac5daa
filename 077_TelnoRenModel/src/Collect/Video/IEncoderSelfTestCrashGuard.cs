using MelraLin.Video.Core.GPU;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Collect.Video;

/// <summary>
/// Verdict from the startup guard when deciding what to do with a profile about to self-test.
/// </summary>
public enum SelfTestGuardVerdict
{
    /// <summary>No prior interruption evidence — run the test normally.</summary>
    RunTest,

    /// <summary>This {profile, adapter} is quarantined from a previous interruption — skip it this run.</summary>
    Quarantined,

    /// <summary>A pass from this app version has already finalized — skip the whole pass this startup.</summary>
    SkipThisStartup,
}

/// <summary>
/// Startup crash guard for the codec self-test. Uses a durable started/finished
/// marker pair (written via <see cref="MelraLin.Utils.Crashes.DurableMarker"/>)
/// so a hard crash or pull-the-plug during a self-test NEVER repeats. On startup,
/// for each probed encoder the guard decides whether to run, skip-this-session, or
/// quarantine off the failing {profile, adapter} for subsequent launches.
/// </summary>
public interface IEncoderSelfTestCrashGuard
{
    /// <summary>
    /// Evaluate the marker + reconcile ledger state for this profile on this adapter.
    /// Called once per probed profile during the pass.
    /// </summary>
    SelfTestGuardVerdict Check(IVideoEncoderProfile profile, AdapterIdentity adapter);

    /// <summary>
    /// Write the STARTED marker durably (FlushToDisk) and return false if the write
    /// failed. Caller MUST NOT run the hardware test when this returns false — the
    /// whole pass should abort to preserve the crash-proof invariant.
    /// </summary>
    bool BeginTest(IVideoEncoderProfile profile, AdapterIdentity adapter);

    /// <summary>
    /// Write the FINISHED marker durably, paired with a prior BeginTest. After this
    /// returns, the marker pair is removable on next startup.
    /// </summary>
    void EndTest(IVideoEncoderProfile profile, AdapterIdentity adapter);

    /// <summary>
    /// Record that the pass reached FinalizeAndCommit for the current app version.
    /// Subsequent startups at the same version skip the pass entirely and reuse the
    /// cached ledger.
    /// </summary>
    void CompletePass();
}
