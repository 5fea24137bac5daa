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
    Analysis
}
