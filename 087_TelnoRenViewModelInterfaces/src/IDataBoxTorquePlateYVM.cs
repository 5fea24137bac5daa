namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Graph data box of the plate torque about Y.
    /// </summary>
    public interface IDataBoxTorquePlateYVM : IDataBoxGraphVM
    {
    }
}
