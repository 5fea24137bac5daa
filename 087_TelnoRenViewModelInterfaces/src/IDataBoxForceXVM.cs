namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Graph data box of the sideways force (X); the graph members come from IDataBoxGraphVM.
    /// </summary>
    public interface IDataBoxForceXVM : IDataBoxGraphVM
    {
    }
}
