namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Graph data box of the frontal plane torque; the graph members come from IDataBoxGraphVM.
    /// </summary>
    public interface IDataBoxFrontalPlaneTorqueVM : IDataBoxGraphVM
    {
    }
}
