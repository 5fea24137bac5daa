namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Graph data box of the plate torque about X.
    /// </summary>
    public interface IDataBoxTorquePlateXVM : IDataBoxGraphVM
    {
    }
}
