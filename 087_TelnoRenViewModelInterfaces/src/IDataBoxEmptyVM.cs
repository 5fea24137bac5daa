namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Data box slot with nothing to show.
    /// </summary>
    public interface IDataBoxEmptyVM : IDataBoxVM
    {
    }
}
