using TelnoRen.Model.Interfaces.FrontalPlaneTorque;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.DataViews.FrontalPlaneTorque;

namespace TelnoRen.ViewModel.Design;

/// <summary>
/// Sample with no values; it relies on the base graph defaults.
/// </summary>
public class DataBoxFrontalPlaneTorqueDesignVM : BaseDataBoxGraphDesignVM, IDataBoxFrontalPlaneTorqueVM
{
    public DataBoxFrontalPlaneTorqueDesignVM()
    {
    }
}
