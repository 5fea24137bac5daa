using TelnoRen.Model.Interfaces.Analysis;

namespace TelnoRen.Model.Analysis.Entries.SensorPlate;

/// <summary>
/// Graph entry of the frontal plane torque (the view model is chosen by this type).
/// </summary>
public interface IAnalysisEntryGraphFrontalPlaneTorque : IAnalysisEntryGraphBase
{
}
