namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Graph data box of the torque of the person about the vertical (Z) axis.
    /// </summary>
    public interface IDataBoxTorquePersonZVM : IDataBoxGraphVM
    {
    }
}
