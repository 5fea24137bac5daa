/*
 * Immutable pair of a sub-view name and whether selecting it highlights every layout entry instead
 * of matching by name.
 */
using TelnoRen.ViewModel.Interfaces.Assessment;

namespace TelnoRen.ViewModel.Assessment;

public sealed class AssessmentDataBoxSubViewVM: IAssessmentDataBoxSubViewVM
{
    public AssessmentDataBoxSubViewVM(string name, bool highLightAll)
    {
        Name = name;
        HighLightAll = highLightAll;
    }

    public string Name { get; }
    public bool HighLightAll { get; }
}
