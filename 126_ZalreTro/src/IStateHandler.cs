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
}
