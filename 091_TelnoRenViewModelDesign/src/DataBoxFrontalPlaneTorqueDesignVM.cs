/*
 * Adds no members; everything comes from BaseDataBoxGraphDesignVM.
 */
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design;

public class DataBoxFrontalPlaneTorqueDesignVM : BaseDataBoxGraphDesignVM, IDataBoxFrontalPlaneTorqueVM
{
    public DataBoxFrontalPlaneTorqueDesignVM()
    {
    }
}
