namespace TelnoRen.ViewModel.Interfaces.Menu;

public enum MenuViewEnum
{
    /// <summary>
    /// Only the first two values have explicit numbers. The rest follow from 2 upward, so inserting
    /// a member renumbers every value after it.
    /// </summary>
    Startup = 0,
    Settings = 1,
    ChooseNewUserOrGroup,
    AssessmentTestSelectUserOrGroup,
    AnalyzeSelectUserOrGroup,
    SwingSelectUserOrGroup,
    ImportSelectUserOrGroup,
    CreateGroup,
    EditGroup,
    CreateUser,
    EditUser,
    SelectActivity,
    SelectTestSet,
    CreateTestSet,
    EditTestSet,
    Help,  
    Analysis,

    // Names the current main menu (071 MainMenuVM) uses for the screens above. ToString may print the alias.
    AssessmentMode = AssessmentTestSelectUserOrGroup,
    AnalyzeMode = AnalyzeSelectUserOrGroup,
    SwingMode = SwingSelectUserOrGroup,
    ImportMode = ImportSelectUserOrGroup,
    NewStudentOrGroup = ChooseNewUserOrGroup,
    NewGroup = CreateGroup,
    NewStudent = CreateUser,
    EditStudent = EditUser,
    NewTestSet = CreateTestSet,
    Activity = SelectActivity,

    /// <summary>
    /// Starts the session on the chosen take's chapters; has no screen of its own (071 MainMenuVM).
    /// </summary>
    ReviewTakeChapters = 17,

    /// <summary>
    /// View 062 TakeLoadService asks the main menu for after a take handed in from outside was loaded.
    /// </summary>
    OpenSessionBrowser = 18
}
