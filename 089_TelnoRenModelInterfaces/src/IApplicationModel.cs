namespace TelnoRen.Model.Interfaces {
    public interface IApplicationModel {
        void AddExitRequestHandler(IApplicationExitRequestHandler handler);
        bool RemoveExitRequestHandler(IApplicationExitRequestHandler handler);
        bool ContainsExitRequestHandler(IApplicationExitRequestHandler handler);

        event Action? ApplicationExitRequested;
        event Action? ApplicationExiting;
        /// <summary>
        /// RequestExit returns one response per registered handler. onExiting runs only once the
        /// exit proceeds.
        /// </summary>
        IReadOnlyList<ApplicationExitResponse> RequestExit(object sender, Action? onExiting = null);

        event Action? RequestsCloseMainWindow;

        /// <summary>
        /// AppState follows the ApplicationState values, from Uninitialized through AppClosed.
        /// </summary>
        IObservable<ApplicationState> AppState { get; }
        bool ExitRequested { get; }

        nint GetMainWindowHandle();

        /// <summary>
        /// Sets the current application state.
        /// </summary>
        void SetApplicationState(ApplicationState state);

        /// <summary>
        /// Signals that the specified Exiting handler is starting its teardown,
        /// to prevent failures propagating for application exit denial.
        /// </summary>
        void NotifyExitTeardownStarting();
    }
}
