namespace TelnoRen.Model.Interfaces.Analysis;

/// <summary>
/// Graph entry of the plate torque about the Y axis (the view model is chosen by this type).
/// </summary>
public interface IAnalysisEntryGraphTorquePlateY : IAnalysisEntryGraphBase
{
}
