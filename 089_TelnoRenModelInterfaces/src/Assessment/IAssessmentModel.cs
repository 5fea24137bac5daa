/*
 * Drives an assessment session. It exposes non-blocking streams for recording mode, current and
 * next entry and take count, plus a countdown event. Its calls start, advance and redo entries,
 * switch athletes, and end the session asynchronously.
 */
using MelraLin.Utils.Rx;

namespace TelnoRen.Model.Interfaces.Assessment;

public interface IAssessmentModel
{
    INonBlockingObservable<RecordingModeEnum> RecordingMode { get; }
    INonBlockingObservable<IActivityAssessmentEntry> CurrentEntry { get; }
    INonBlockingObservable<IActivityAssessmentEntry> NextEntry { get; }
    INonBlockingObservable<int> CurrentTakeCount { get; }

    event Action OnCountdownTriggerStarted;

    void StartAssessment();
    /// <summary>
    /// goToEntry defaults to 1 when omitted.
    /// </summary>
    void GoToNextAssessment(int goToEntry = 1);
    void RedoAssessment();

    void StartNewAthlete();
    void GoToNextAthlete();

    Task EndSession();
}
