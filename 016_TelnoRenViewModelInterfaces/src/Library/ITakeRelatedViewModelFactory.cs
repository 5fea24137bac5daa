namespace TelnoRen.ViewModel.Interfaces.Library;

/// <summary>
/// Creates view models for takes in the library.
/// </summary>
public interface ITakeRelatedViewModelFactory
{
    /// <summary>
    /// This will load the stack take or return an already loaded one.
    /// </summary>
    IStackTakeVM CreateStackTakeVM(int takeId);
}
