namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Graph data box of the plate torque about the vertical (Z) axis.
    /// </summary>
    public interface IDataBoxTorquePlateZVM : IDataBoxGraphVM
    {
    }
}
