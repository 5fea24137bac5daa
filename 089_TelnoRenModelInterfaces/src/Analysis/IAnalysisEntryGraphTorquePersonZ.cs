namespace TelnoRen.Model.Interfaces.Analysis;

/// <summary>
/// Graph entry of the person's torque about the vertical axis (the view model is chosen by this type).
/// </summary>
public interface IAnalysisEntryGraphTorquePersonZ : IAnalysisEntryGraphBase
{
}
