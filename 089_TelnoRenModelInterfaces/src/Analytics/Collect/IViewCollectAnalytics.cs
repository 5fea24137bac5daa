/*
 * View analytics that record view changes by ViewCollectNameEnum, free-text actions, and the
 * current duration through an argument-less call. Each enum member carries a Description attribute
 * with its label. The labels are grouped by prefixes such as User/Group, Group, User, Activity and
 * Test Set.
 */
using System.ComponentModel;

namespace TelnoRen.Model.Interfaces.Analytics.Collect;

public interface IViewCollectAnalytics
{
    Task CollectViewChangeAsync(ViewCollectNameEnum view);
    Task CollectActionAsync(string action);
    Task CollectCurrentDurationAsync();
}

/// <summary>
/// Startup is 0 and so the enum's default value.
/// </summary>
public enum ViewCollectNameEnum
{
    [Description("Startup")]
    Startup,
    [Description("Settings")]
    Settings,
    [Description("User/Group: Choose")]
    ChooseNewUserOrGroup,
    /// <summary>
    /// The select-user labels differ only in purpose, Assessment, Analyze or Swing, so each
    /// selection screen reports a distinct label.
    /// </summary>
    [Description("User/Group: Select For Assessment")]
    AssessmentTestSelectUserOrGroup,
    [Description("User/Group: Select For Analyze")]
    AnalyzeSelectUserOrGroup,
    [Description("User/Group: Select For Swing")]
    SwingSelectUserOrGroup,
    [Description("User/Group: Import")]
    ImportSelectUserOrGroup,
    [Description("Group: Create")]
    CreateGroup,
    [Description("Group: Edit")]
    EditGroup,
    [Description("User: Create")]
    CreateUser,
    [Description("User: Edit")]
    EditUser,
    [Description("Activity: Select")]
    SelectActivity,
    [Description("Test Set: Select")]
    SelectTestSet,
    [Description("Test Set: Create")]
    CreateTestSet,
    [Description("Test Set: Edit")]
    EditTestSet,
    [Description("Help")]
    Help,
    [Description("Analysis")]
    Analysis
}
