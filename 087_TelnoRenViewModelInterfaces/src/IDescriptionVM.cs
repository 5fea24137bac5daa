/*
 * Declares a single read-only Description string.
 */
namespace TelnoRen.ViewModel.Interfaces
{
    public interface IDescriptionVM
    {
        string Description { get; }
    }
}
