namespace TelnoRen.Model.Interfaces {
    public enum ApplicationState {
        Uninitialized,
        Starting,
        Started,
        ExitRequested,
        Exiting,
        RequestsCloseMainWindow,
        AppClosed,
        // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
        InitialState = Uninitialized,
        ExitComplete = AppClosed,
        // 110 ApplicationModel: set when an exit is requested, before the handlers answer.
        ClosingRequested = ExitRequested,
    }

    /// <summary>
    /// Flags, so a box can be marked for both live and playback at once (value 3).
    /// </summary>
    [Flags]
    public enum DataBoxPresentationMode {
        Live = 1 << 0,
        Playback = 1 << 1,
        Hosted = 1 << 2,
        StationTablet = 1 << 3
    }
}
