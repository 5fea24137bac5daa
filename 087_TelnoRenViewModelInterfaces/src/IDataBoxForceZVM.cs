namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Graph data box of the vertical force (Z); the graph members come from IDataBoxGraphVM.
    /// </summary>
    public interface IDataBoxForceZVM : IDataBoxGraphVM
    {
    }
}
