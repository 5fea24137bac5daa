namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Graph data box of the centre-of-pressure velocity; the graph members come from IDataBoxGraphVM.
    /// </summary>
    public interface IDataBoxCOPVelocityVM : IDataBoxGraphVM
    {
    }
}
