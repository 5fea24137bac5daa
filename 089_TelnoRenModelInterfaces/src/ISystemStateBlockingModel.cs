/*
 * Keeps a registry of tasks that block system state changes. A task is registered with a title,
 * message, cancellation source, operation and dialog settings. Callers can list the tasks, ask
 * whether an operation has any, or check asynchronously before a change.
 */
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.State;
using MelraLin.MotionCatalyst.DomainModel;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace TelnoRen.Model.Interfaces;

public interface ISystemStateBlockingModel
{
    ISystemStateBlockingTask RegisterBlockingTask(string title, string message, CancellationTokenSource cts,
        StateChangeOperationEnum stateChangeOperation, MessageBoxButton buttonType, TelnoRenDialogsEnum dialogType);
    bool HasBlockingTasks(StateChangeOperationEnum stateChangeOperation);
    IEnumerable<ISystemStateBlockingTask> GetBlockingTasks();

    Task<bool> CheckBlockingTasksAsync(
        StateChangeOperationEnum stateChangeOperation);
}
