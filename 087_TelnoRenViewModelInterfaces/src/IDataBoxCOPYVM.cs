namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Graph data box of the centre of pressure along Y; the graph members come from IDataBoxGraphVM.
    /// </summary>
    public interface IDataBoxCOPYVM : IDataBoxGraphVM
    {
    }
}
