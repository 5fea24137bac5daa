namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Graph data box of the forward force (Y); the graph members come from IDataBoxGraphVM.
    /// </summary>
    public interface IDataBoxForceYVM : IDataBoxGraphVM
    {
    }
}
