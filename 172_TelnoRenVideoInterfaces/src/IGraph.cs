/*
 * Defines the control contract for a media graph: Run, RunAt, Pause and Stop, each returning a
 * bool for success. Events fire for start, pause, stop, creation, destruction and completion, each
 * passing the graph itself. Current state and start time can be read, and disposal is tracked
 * through IsDisposed.
 */
using System;

namespace TelnoRen.Video.Interfaces
{
    /// <summary>
    /// Null is the first member and so has the value 0, which makes it the default of any
    /// uninitialized GraphStateEnum field.
    /// </summary>
    public enum GraphStateEnum
    {
        Null,
        Stopped,
        Paused,
        Running
    }

    public interface IGraph
        : IDisposable
    {

        GraphStateEnum GraphState { get; }

        event Action<IGraph> GraphStarted;
        event Action<IGraph> GraphPaused;
        event Action<IGraph> GraphStopped;
        event Action<IGraph> GraphCreated;
        event Action<IGraph> GraphDestroying;
        event Action<IGraph> GraphComplete;

        bool Run();
        bool RunAt(long time);
        bool Pause();
        bool Stop();

        void HandleGraphEvents();

        TimeSpan StartTime { get;  }

        bool IsDisposed { get; }
    }
}
