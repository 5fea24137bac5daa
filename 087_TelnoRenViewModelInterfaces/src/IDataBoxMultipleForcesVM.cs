namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Graph data box showing several force components at once, with one sub-view per component.
    /// </summary>
    public interface IDataBoxMultipleForcesVM : IDataBoxGraphVM
    {
    }
}
