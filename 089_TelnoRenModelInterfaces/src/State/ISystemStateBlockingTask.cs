using TelnoRen.Model.Interfaces.Messages;
using MelraLin.MotionCatalyst.DomainModel;

namespace TelnoRen.Model.Interfaces.State;

public interface ISystemStateBlockingTask : IDisposable
{
    string Title { get; }
    string BlockingMessage { get; }
    StateChangeOperationEnum StateChangeOperation { get; }
    MessageBoxButton ButtonType { get; }
    TelnoRenDialogsEnum DialogType { get; }

    void Cancel();

    event Action<ISystemStateBlockingTask>? OnComplete;
    bool IsComplete { get; }
}

/// <summary>
/// Flag values, one bit each, so an operation set can be combined with bitwise OR. All is 0b1111,
/// the four operations together; a new operation needs its own bit and must also be added to All.
/// </summary>
[Flags]
public enum StateChangeOperationEnum
{
    StartCapture = 0b00000001,
    StopCapture = 0b00000010,
    CloseTake = 0b00000100,
    EndSession = 0b00001000,
    All = 0b00001111,
    // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
    CaptureCreate = 16,
    // 110 State/WorkModel: opening a take replaces (closes) the open one; closing the session ends it.
    OpenTake = CloseTake,
    CloseSession = EndSession,
}
