namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Graph data box of the centre of pressure along X; the graph members come from IDataBoxGraphVM.
    /// </summary>
    public interface IDataBoxCOPXVM : IDataBoxGraphVM
    {
    }
}
