/// <summary>
/// Receives notification when a state is entered or left.
/// </summary>
internal interface IStateHandler {
    /// <summary>
    /// Called when the state is entered.
    /// </summary>
    void OnEnter();

    /// <summary>
    /// Called when the state is left.
    /// </summary>
    void OnExit();

    /// <summary>
    /// Sets the elapsed time back to zero.
    /// </summary>
    void ResetTimer();

    /// <summary>
    /// Milliseconds elapsed since the state was entered.
    /// </summary>
    long ElapsedMilliseconds { get; }
}
