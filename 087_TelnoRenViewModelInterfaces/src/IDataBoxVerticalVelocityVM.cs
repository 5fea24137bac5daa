namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Graph data box of the vertical velocity of the centre of mass.
    /// </summary>
    public interface IDataBoxVerticalVelocityVM : IDataBoxGraphVM
    {
    }
}
