namespace TelnoRen.ViewModel.Interfaces;

/// <summary>
/// Top-level program states; exactly one is active at a time.
/// </summary>
public enum TelnoRenProgramStateEnum
{
    Menu,
    Analysis,
    Assessment,
    Help,
    TestReportMode,
    // While the program starts up (the main window blocks the menu actions in it).
    Loading = 5
}
