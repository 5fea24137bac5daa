using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Interfaces.Wrappers;

namespace TelnoRen.Model.Interfaces.Assessment;

/// <summary>
/// State for the test report mode: the takes on offer and the one currently opened.
/// </summary>
public interface ITestReportModeModel
{
    /// <summary>
    /// Live list of takes; subscribers are notified as takes are added or removed.
    /// </summary>
    IObservableList<Take> Takes { get; }

    /// <summary>
    /// Emits the take last opened through OpenTake, with its data loaded.
    /// </summary>
    INonBlockingObservable<ITakeWithData> SelectedTake { get; }

    /// <summary>
    /// Opening a take pushes its loaded data to SelectedTake.
    /// </summary>
    void OpenTake(Take take);
}

/// <summary>
/// Steps of a recording attempt, from the current try through redo, waiting and finishing.
/// </summary>
public enum RecordingModeEnum
{
    Current,
    Redo,
    LastRedo,
    WaitingMovement,
    GetReady,
    Finished,

    // Names 110 Assessment/AssessmentModel uses: Ready before a try, Shoot for the current try,
    // Complete for the redo of the last entry, NoMoreRemainingEntries when all are done.
    // ToString may print an alias.
    Ready = GetReady,
    Shoot = Current,
    Complete = LastRedo,
    NoMoreRemainingEntries = Finished,

    /// <summary>
    /// A countdown runs before the try is shot.
    /// </summary>
    Countdown = Finished + 1,
}
